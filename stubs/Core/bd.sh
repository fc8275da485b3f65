#!/usr/bin/env bash
# Stand-in for the core library's SQL Server: as root, installs and starts PostgreSQL 15, sets the
# password of the default connection string (SELNELOR_BD in the README) and creates database
# escola from schema.sql when it does not exist yet. It never wipes an existing database.
set -e
cd "$(dirname "$0")"
if [ ! -x /usr/lib/postgresql/15/bin/postgres ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
pg_ctlcluster 15 main start || [ $? -eq 2 ]
runuser -u postgres -- psql -qc "alter user postgres password 'postgres'"
if [ -z "$(runuser -u postgres -- psql -tAc "select 1 from pg_database where datname = 'escola'")" ]; then
    runuser -u postgres -- createdb escola
    runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -d escola < schema.sql
fi
