#!/usr/bin/env bash
# The project's two commands: `./run.sh test` builds and runs the tests, `./run.sh start` starts the host.
# Both first (re)create the private PostgreSQL database (port from src/App.config) from src/Database/*.sql
# and start the stand-ins of stubs/StandIns on port 18081.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_THREADS_PER_CPU=16
pgport=$(grep -o 'Port=[0-9]*' src/App.config | head -1 | cut -d= -f2)
pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
pgdata=/tmp/talberex-pg-$pgport
as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

database() {
  [ -d "$pgdata" ] || as_pg "$pgbin/initdb" -D "$pgdata" -A trust -U postgres >/dev/null
  as_pg "$pgbin/pg_ctl" -D "$pgdata" status >/dev/null ||
    as_pg "$pgbin/pg_ctl" -D "$pgdata" -o "-p $pgport -k /tmp" -l "$pgdata/log" -w start >/dev/null 9>&-
  psql -q -h localhost -p "$pgport" -U postgres -c "DROP DATABASE IF EXISTS talberex" -c "CREATE DATABASE talberex"
  for f in src/Database/schema.sql src/Database/data-*.sql; do
    if [ -f "$f" ]; then psql -q -v ON_ERROR_STOP=1 -h localhost -p "$pgport" -U postgres -d talberex -f "$f" >/dev/null; fi
  done
}

standins() {
  dotnet build -v q stubs/StandIns >/dev/null
  mono --debug stubs/StandIns/bin/Debug/net48/StandIns.exe 18081 9>&- &
  trap "kill $! 2>/dev/null" EXIT
}

exec 9>/tmp/talberex-run.lock
flock 9   # one run at a time on this machine: the database and port 18081 are shared

case "${1:-}" in
  test) database && standins && dotnet test tests/Talberex.Int.Tests "${@:2}" ;;
  start) database && standins && dotnet build src/Talberex.Int.csproj && mono --debug src/bin/Debug/net48/Talberex.Int.exe ;;
  *) echo "usage: ./run.sh test|start" >&2; exit 2 ;;
esac
