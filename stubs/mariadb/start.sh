#!/usr/bin/env bash
# Stand-in for the SQL Server that the program talks to: starts Debian's MariaDB with its own data
# folder (.db/ at the repo root), on 127.0.0.1 and the DbPort of App.config, with sql_mode=MSSQL and
# lower_case_table_names=1, then loads db/schema.sql into a fresh database.
# Usage: stubs/mariadb/start.sh [database]   (default: the database named in App.config)
set -euo pipefail
root="$(cd "$(dirname "$0")/../.." && pwd)"
port=$(sed -n 's/.*key="DbPort" value="\([0-9]*\)".*/\1/p' "$root/App.config")
db="${1:-$(sed -n 's/.*Database=\([^;]*\);.*/\1/p' "$root/App.config")}"
data="$root/.db"
client() { mariadb --protocol=tcp -h127.0.0.1 -P"$port" -uroot "$@"; }

if ! mariadb-admin --protocol=tcp -h127.0.0.1 -P"$port" -uroot ping >/dev/null 2>&1; then
  if [ ! -d "$data/mysql" ]; then
    mkdir -p "$data"
    mariadb-install-db --user="$(id -un)" --datadir="$data/mysql" --auth-root-authentication-method=normal \
      --lower-case-table-names=1 >/dev/null
  fi
  mariadbd --user="$(id -un)" --datadir="$data/mysql" --bind-address=127.0.0.1 --port="$port" \
    --socket="$data/mysqld.sock" --pid-file="$data/mysqld.pid" --skip-name-resolve \
    --sql-mode=MSSQL --lower-case-table-names=1 --character-set-server=utf8mb4 \
    --collation-server=utf8mb4_general_ci --log-error="$data/error.log" >/dev/null 2>&1 &
  for _ in $(seq 1 60); do
    mariadb-admin --protocol=tcp -h127.0.0.1 -P"$port" -uroot ping >/dev/null 2>&1 && break
    sleep 0.5
  done
fi

client -e "drop database if exists \`$db\`; create database \`$db\`;"
client "$db" < "$root/db/schema.sql"
echo "MariaDB on 127.0.0.1:$port, database $db loaded"
