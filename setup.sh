#!/usr/bin/env bash
# Sets up this machine for ctw_maintenance and its tests: installs the Debian packages, starts
# MariaDB (non-strict SQL mode) when it is not running, creates the test database from
# src/schema.sql and registers the DSN for it.
set -euo pipefail
cd "$(dirname "$0")"
DATABASE=${CTW_DATABASE:-ctw_test}
DSN=${CTW_DSN:-ctw_test}

missing=""
for package in mono-devel unixodbc unixodbc-dev odbc-mariadb mariadb-server gcc; do
  dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi

cat > /etc/mysql/mariadb.conf.d/99-ctw.cnf <<CNF
[mysqld]
sql_mode=
lower_case_table_names=1
CNF
if ! mysqladmin ping >/dev/null 2>&1; then
  service mariadb start
elif [ "$(mysql -N -e 'SELECT @@lower_case_table_names')" != 1 ]; then
  service mariadb restart
fi

mysql -e "DROP DATABASE IF EXISTS $DATABASE; CREATE DATABASE $DATABASE;
  CREATE USER IF NOT EXISTS 'ctw'@'localhost' IDENTIFIED BY 'ctw';
  GRANT ALL ON $DATABASE.* TO 'ctw'@'localhost';"
mysql "$DATABASE" < src/schema.sql

# add_dsn: the driver name that the program asks for, with the stand-in setup library
gcc -shared -fPIC -o /usr/local/lib/libctw_odbc_setup.so stubs/odbc_setup.c -lodbcinst
odbcinst -i -d -r >/dev/null <<INI
[MySQL ODBC 5.1 Driver]
Driver=libmaodbc.so
Setup=/usr/local/lib/libctw_odbc_setup.so
INI

odbcinst -i -s -l -r <<INI
[$DSN]
Driver=MariaDB Unicode
SERVER=localhost
DATABASE=$DATABASE
USER=ctw
PASSWORD=ctw
INI
echo "setup: database $DATABASE ready, DSN $DSN registered"
