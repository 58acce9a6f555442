#!/usr/bin/env bash
# Starts PostgreSQL and, when the database is new, creates the role and database and loads
# db/schema.sql and db/seed.sql. Must run as root (it uses the postgres account).
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
pg_lsclusters -h | grep -q online || pg_ctlcluster 15 main start
for i in $(seq 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
psql_pg() { su postgres -c "psql -qtA -v ON_ERROR_STOP=1 $*"; }
if [ -z "$(psql_pg "-c \"SELECT 1 FROM pg_roles WHERE rolname='indicadores'\"")" ]; then
  psql_pg "-c \"CREATE ROLE indicadores LOGIN PASSWORD 'indicadores'\""
fi
if [ -z "$(psql_pg "-c \"SELECT 1 FROM pg_database WHERE datname='indicadores'\"")" ]; then
  psql_pg "-c \"CREATE DATABASE indicadores OWNER indicadores\""
  for f in schema seed; do
    PGPASSWORD=indicadores psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U indicadores -d indicadores -f "$root/db/$f.sql"
  done
fi
