-- Stand-in login for the Posware MySQL database on MariaDB (TCP from 127.0.0.1).
-- Matching PoswareMySql setting:
--   Server=127.0.0.1;Port=3306;Database=cassamaster;User ID=posware;Password=posware
-- Load after schema.sql with: mysql -u root < stubs/posware/user.sql

CREATE USER IF NOT EXISTS 'posware'@'127.0.0.1' IDENTIFIED BY 'posware';
CREATE USER IF NOT EXISTS 'posware'@'localhost' IDENTIFIED BY 'posware';
GRANT SELECT, INSERT, UPDATE, DELETE ON cassamaster.* TO 'posware'@'127.0.0.1';
GRANT SELECT, INSERT, UPDATE, DELETE ON cassamaster.* TO 'posware'@'localhost';
FLUSH PRIVILEGES;
