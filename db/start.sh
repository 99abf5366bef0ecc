#!/usr/bin/env bash
# Database stand-in for this machine: Debian's MariaDB in place of the MySQL server that the
# program's connection string names (localhost:3307, user root, database telmevo_staging).
# Installs mariadb-server when missing, starts mariadbd on 127.0.0.1:3307 when nothing listens
# there, sets root's password to the one in Program.cs, and creates telmevo_staging from
# db/baseline.sql when that database does not exist. Safe to run twice.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
data=/var/tmp/telmevo-mariadb
sock=$data/mysqld.sock
port=3307
password='<password>'

if ! command -v mariadbd >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi

listening() { (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; }

if ! listening; then
  if [ ! -d "$data/mysql" ]; then
    mkdir -p "$data"
    mariadb-install-db --no-defaults --user=root --datadir="$data" --auth-root-authentication-method=socket --skip-test-db >/dev/null
  fi
  setsid nohup mariadbd --no-defaults --user=root --datadir="$data" --socket="$sock" \
    --port=$port --bind-address=127.0.0.1 --pid-file="$data/mariadbd.pid" --log-error="$data/error.log" \
    --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci </dev/null >/dev/null 2>&1 &
  for _ in $(seq 1 60); do listening && break; sleep 1; done
  listening || { echo "mariadbd did not start; see $data/error.log" >&2; exit 1; }
fi

sql() { mariadb --no-defaults --protocol=socket --socket="$sock" -uroot "$@"; }
for _ in $(seq 1 30); do sql -e 'SELECT 1' >/dev/null 2>&1 && break; sleep 1; done
sql -e "ALTER USER root@localhost IDENTIFIED VIA mysql_native_password USING PASSWORD('$password') OR unix_socket;"

if [ -z "$(sql -N -e "SHOW DATABASES LIKE 'telmevo_staging'")" ]; then
  sql -e 'CREATE DATABASE telmevo_staging'
  if [ -f "$here/baseline.sql" ]; then sql telmevo_staging < "$here/baseline.sql"; fi
fi
