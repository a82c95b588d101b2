#!/usr/bin/env bash
# Part of the SQL Server stand-in: starts the local PostgreSQL that takes SQL Server's place,
# makes the login and database that src/Config.xml names, loads the T-SQL functions and the
# schema, and creates the per-day Msg_Timing tables of the last seven days, which in the real
# system the message receiver creates. Idempotent; run as root.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)

if ! command -v pg_lsclusters >/dev/null || [ -z "$(pg_lsclusters -h)" ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql
fi
read -r version cluster _ < <(pg_lsclusters -h | head -n 1)
pg_ctlcluster "$version" "$cluster" status >/dev/null || pg_ctlcluster "$version" "$cluster" start

as_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q -tA "$@"; }
if [ -z "$(as_postgres -c "select 1 from pg_roles where rolname = 'statdata'")" ]; then
    as_postgres -c "create role statdata login password 'statdata'"
fi
if [ -z "$(as_postgres -c "select 1 from pg_database where datname = 'statdata'")" ]; then
    as_postgres -c "create database statdata owner statdata"
fi

export PGPASSWORD=statdata PGOPTIONS="-c client_min_messages=warning"
statdata() { psql -h localhost -U statdata -d statdata -v ON_ERROR_STOP=1 -q "$@"; }
statdata < "$here/tsql.sql"
statdata < "$here/../src/schema.sql"
for day in 0 1 2 3 4 5 6; do
    statdata -c "create table if not exists Msg_Timing_$(date -d "-$day day" +%Y%m%d) (like Msg_Timing)"
done
echo "PostgreSQL $version/$cluster: database statdata ready"
