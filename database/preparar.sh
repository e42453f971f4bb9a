#!/usr/bin/env bash
# Installs Mono and MariaDB where missing, starts MariaDB, creates the database ferreteria anew
# with its user, and loads the store's schema and the stand-ins' SQL.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v mono >/dev/null || ! command -v mysqld_safe >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mariadb-server
fi
if ! mysqladmin ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe >/tmp/mysqld.log 2>&1 &)
  for i in $(seq 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -uroot <<'SQL'
DROP DATABASE IF EXISTS ferreteria;
CREATE DATABASE ferreteria;
CREATE USER IF NOT EXISTS 'ferreteria'@'localhost' IDENTIFIED BY 'ferreteria';
CREATE USER IF NOT EXISTS 'ferreteria'@'127.0.0.1' IDENTIFIED BY 'ferreteria';
GRANT ALL ON ferreteria.* TO 'ferreteria'@'localhost';
GRANT ALL ON ferreteria.* TO 'ferreteria'@'127.0.0.1';
SQL
for archivo in database/schema.sql stubs/mariadb/any_value.sql stubs/ContpaqiSdkComercial/comercial.sql; do
  mysql -uroot ferreteria < "$archivo"
done
# The fixed share that the invoice files are copied to, as Mono with MONO_IOMAP=all resolves it.
mkdir -p /servidor.example/premium/cfdiPV
