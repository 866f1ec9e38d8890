#!/usr/bin/env bash
# Stand-in for the Oracle server: starts the machine's PostgreSQL when it is down, creates the
# role and database that src/App.config names, and loads db/schema.sql, stubs/oracle.sql and a
# few sample rows. Run as root; safe to run again.
set -euo pipefail
cd "$(dirname "$0")/.."
read -r version cluster port status _ < <(pg_lsclusters -h | head -n 1)
[ "$status" = online ] || pg_ctlcluster "$version" "$cluster" start
psql() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }
psql -tc "SELECT 1 FROM pg_roles WHERE rolname = 'ejgensettle'" | grep -q 1 ||
    psql -c "CREATE ROLE ejgensettle LOGIN PASSWORD 'ejgensettle'"
psql -tc "SELECT 1 FROM pg_database WHERE datname = 'ejgensettle'" | grep -q 1 ||
    psql -c "CREATE DATABASE ejgensettle OWNER ejgensettle"
export PGPASSWORD=ejgensettle PGOPTIONS="-c client_min_messages=warning"
db() { command psql -v ON_ERROR_STOP=1 -q -h localhost -p "$port" -U ejgensettle ejgensettle "$@"; }
db -f db/schema.sql
db -f stubs/oracle.sql
# A merchant at client_level '003' with an email, its active terminal TERM001 and an inactive
# terminal TERM002.
db <<'SQL'
INSERT INTO Merchant_tbl VALUES (1001, 'RET1001', '005', '003') ON CONFLICT DO NOTHING;
INSERT INTO merchant_address VALUES (1001, 'merchant1001@mail.example') ON CONFLICT DO NOTHING;
INSERT INTO device_link_tbl VALUES ('TERM001', 1001, '001'), ('TERM002', 1001, '002') ON CONFLICT DO NOTHING;
SQL
