#!/usr/bin/env bash
# Installs (if missing) and starts PostgreSQL 15 with PostGIS 3 on loopback, creates the telmerex role,
# and exports TELMEREX_CONNECTION_STRING. Source it: `. scripts/start-db.sh`
set -e
SUDO=""; AS_POSTGRES="runuser -u postgres --"
[ "$(id -u)" -eq 0 ] || { SUDO="sudo"; AS_POSTGRES="sudo -u postgres"; }
if [ ! -f /usr/lib/postgresql/15/lib/postgis-3.so ] || [ ! -f /usr/share/postgresql/15/extension/postgis.control ]; then
    $SUDO apt-get update -qq
    DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -qq postgresql-15 postgresql-15-postgis-3 >/dev/null
fi
pg_lsclusters -h | grep -q '^15 *main' || $SUDO pg_createcluster 15 main >/dev/null
$SUDO pg_ctlcluster 15 main start 2>/dev/null || pg_lsclusters -h | grep -q '^15 *main *5432 *online'
$AS_POSTGRES psql -qtAc "SELECT 1 FROM pg_roles WHERE rolname = 'telmerex'" | grep -q 1 ||
    $AS_POSTGRES psql -qc "CREATE ROLE telmerex LOGIN SUPERUSER PASSWORD 'telmerex'"
export TELMEREX_CONNECTION_STRING="Host=127.0.0.1;Port=5432;Database=telmerex_test;Username=telmerex;Password=telmerex"
