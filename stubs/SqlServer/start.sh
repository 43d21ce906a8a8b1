#!/usr/bin/env bash
# Stands in for SQL Server: starts PostgreSQL, builds the TDS stand-in and runs it in the background until its port answers.
# Environment: SQLSTANDIN_PORT (1433), SQLSTANDIN_SCHEMA_DIR (<repo>/src/MelvinixDataLib), SQLSTANDIN_DB_PREFIX (empty).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
port="${SQLSTANDIN_PORT:-1433}"
schemas="${SQLSTANDIN_SCHEMA_DIR:-$(cd "$here/../.." && pwd)/src/MelvinixDataLib}"
log="/tmp/sqlstandin-$port.log"
answers() { (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; }
answers && exit 0

as_postgres() { if [ "$(id -u)" = 0 ]; then su postgres -c "$1"; else sudo -u postgres sh -c "$1"; fi; }
pg_ctlcluster 15 main status >/dev/null 2>&1 || as_postgres "pg_ctlcluster 15 main start"
user="$(id -un)"
as_postgres "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = '$user'\"" | grep -q 1 \
  || as_postgres "psql -qc 'CREATE ROLE \"$user\" SUPERUSER LOGIN'"

dotnet build -c Release -nologo -v q "$here/SqlServerStandIn.csproj" >"/tmp/sqlstandin-build.log" 2>&1 \
  || { cat /tmp/sqlstandin-build.log >&2; exit 1; }
nohup dotnet "$here/bin/Release/net10.0/SqlServerStandIn.dll" --port "$port" --schema-dir "$schemas" \
  --db-prefix "${SQLSTANDIN_DB_PREFIX:-}" >>"$log" 2>&1 &
for _ in $(seq 150); do answers && exit 0; sleep 0.2; done
echo "The SQL Server stand-in did not answer on port $port; see $log" >&2
exit 1
