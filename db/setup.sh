#!/usr/bin/env bash
# Installs Debian's MariaDB when it is missing, starts it when it is not running, creates the
# database and the user of src/appsettings.json and loads schema.sql. Safe to run again: data stays.
set -e
cd "$(dirname "$0")"
if ! dpkg -s mariadb-server >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
mariadb-admin ping >/dev/null 2>&1 || /etc/init.d/mariadb start
mariadb -e "CREATE DATABASE IF NOT EXISTS api;
  CREATE USER IF NOT EXISTS 'api'@'localhost' IDENTIFIED BY 'api';
  GRANT ALL ON api.* TO 'api'@'localhost';"
mariadb api < schema.sql
