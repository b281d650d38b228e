#!/usr/bin/env bash
# Stand-in for the Posware tills' MySQL database: installs MariaDB from Debian when it is missing,
# starts it on 127.0.0.1 and loads the tables and login that DbManager.Posware.PoswareMySql uses.
# Matching setting: PoswareMySql="Server=127.0.0.1;Port=3306;Database=cassamaster;User ID=posware;Password=posware"
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
if ! command -v mysqld >/dev/null 2>&1 && ! [ -x /usr/sbin/mariadbd ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server mariadb-client >/dev/null
fi
if ! mysqladmin ping >/dev/null 2>&1; then
    service mariadb start >/dev/null
fi
for i in $(seq 1 30); do
    mysqladmin ping >/dev/null 2>&1 && break
    sleep 1
done
mysql -u root < "$here/schema.sql"
mysql -u root < "$here/user.sql"
