-- Stand-in for the Posware tills' MySQL database (schema cassamaster), for MariaDB.
-- Only the tables that DbManager.Posware.PoswareMySql reads and writes:
--   mantemp   maintenance rows written by PoswareMySql.ScriviManutenzioni
--   operatori till operators read by PoswareMySql.Operatori
-- Load with: mysql -u root < stubs/posware/schema.sql

CREATE DATABASE IF NOT EXISTS cassamaster CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;

CREATE TABLE IF NOT EXISTS cassamaster.mantemp (
    id BIGINT NOT NULL AUTO_INCREMENT,
    data DATE NOT NULL,
    tabella VARCHAR(30) NOT NULL,
    tipomessaggio VARCHAR(5) NOT NULL,
    buffer TEXT NOT NULL,
    codassortimento INT NOT NULL DEFAULT 0,
    PRIMARY KEY (id),
    KEY ix_mantemp_data (data)
) ENGINE=InnoDB;

CREATE TABLE IF NOT EXISTS cassamaster.operatori (
    id INT NOT NULL,
    operatore VARCHAR(20) NOT NULL,
    psw VARCHAR(20) NULL,
    amministratore TINYINT(1) NOT NULL DEFAULT 0,
    profilo INT NULL,
    barcode VARCHAR(20) NULL,
    PRIMARY KEY (id)
) ENGINE=InnoDB;
