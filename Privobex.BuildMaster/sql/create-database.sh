#!/usr/bin/env bash
# Creates the product's database on a PostgreSQL server and applies the schema (the numbered
# .sql files beside this script, in order). Usage:
#   create-database.sh [database-name]        (default: buildmaster)
# The server is reached through psql's usual variables: PGHOST (default 127.0.0.1), PGPORT
# (default 5432), PGUSER (default postgres), PGPASSWORD. The database must not exist yet.
# Point the program at it with the environment variable BUILDMASTER_POSTGRES_CONNECTION_STRING
# (read by SharedConfig), e.g. Host=127.0.0.1;Port=5432;Database=buildmaster;Username=postgres
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
db=${1:-buildmaster}
export PGHOST=${PGHOST:-127.0.0.1} PGPORT=${PGPORT:-5432} PGUSER=${PGUSER:-postgres}

psql -X -q -v ON_ERROR_STOP=1 -d postgres -v db="$db" -c 'SELECT 1' >/dev/null
psql -X -q -v ON_ERROR_STOP=1 -d postgres -v db="$db" <<'SQL'
CREATE DATABASE :"db" ENCODING 'UTF8' TEMPLATE template0;
SQL
for f in "$here"/[0-9]*.sql; do
    psql -X -q -v ON_ERROR_STOP=1 --single-transaction -d "$db" -f "$f"
done
echo "Database $db created on $PGHOST:$PGPORT; set BUILDMASTER_POSTGRES_CONNECTION_STRING=\"Host=$PGHOST;Port=$PGPORT;Database=$db;Username=$PGUSER\""
