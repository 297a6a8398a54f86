#!/usr/bin/env bash
# Starts the local PostgreSQL (127.0.0.1:54329, socket dir /tmp, trust login as postgres; data in
# $CVM_PGDATA, default /tmp/cvm-pgdata) and creates each plant database named as an argument anew from schema.sql.
# Usage: bash plantdb.sh [plant ...]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
data=${CVM_PGDATA:-/tmp/cvm-pgdata}
run() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
if [ ! -f "$data/PG_VERSION" ]; then
  mkdir -p "$data"
  [ "$(id -u)" != 0 ] || chown postgres: "$data"
  run "$bin/initdb" -A trust -U postgres -D "$data" >/dev/null
fi
run "$bin/pg_ctl" -D "$data" status >/dev/null ||
  run "$bin/pg_ctl" -w -D "$data" -l "$data/server.log" -o "-p 54329 -k /tmp -c listen_addresses=127.0.0.1" start
for db in "$@"; do
  PGOPTIONS="-c client_min_messages=warning" psql -q -h 127.0.0.1 -p 54329 -U postgres -d postgres -c "DROP DATABASE IF EXISTS \"$db\"" -c "CREATE DATABASE \"$db\""
  psql -q -h 127.0.0.1 -p 54329 -U postgres -d "$db" -v ON_ERROR_STOP=1 -f "$here/schema.sql"
done
