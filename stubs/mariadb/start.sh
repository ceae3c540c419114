#!/bin/sh
# Stand-in for the Encore Pro SQL Server database: installs Debian's MariaDB when it is missing, starts it,
# and creates the database encore afresh, with its user and the tables and procedures of encore.sql.
set -e
cd "$(dirname "$0")"
if ! command -v mariadbd >/dev/null; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
mariadb-admin ping >/dev/null 2>&1 || service mariadb start
mariadb -e "DROP DATABASE IF EXISTS encore; CREATE DATABASE encore;
	CREATE USER IF NOT EXISTS encore@localhost IDENTIFIED BY 'encore'; GRANT ALL ON encore.* TO encore@localhost;"
mariadb encore < encore.sql
