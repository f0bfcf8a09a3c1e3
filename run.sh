#!/usr/bin/env bash
# ./run.sh test   installs what is missing, starts the local PostgreSQL with the schema, builds, runs the tests
# ./run.sh start  the same up to the build, then the example host in the foreground (address as 2nd argument)
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

if ! command -v mono >/dev/null || ! command -v pg_ctlcluster >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete postgresql >/dev/null
fi

# The local database of Web.config's ServerConnectionString, with src/Schema.sql loaded.
[ -n "$(pg_lsclusters -h)" ] || pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -n 1)" main >/dev/null
read -r version name _ < <(pg_lsclusters -h | head -n 1)
pg_ctlcluster "$version" "$name" start 2>/dev/null || true
for _ in $(seq 60); do runuser -u postgres -- psql -qtAc 'SELECT 1' >/dev/null 2>&1 && break; sleep 1; done
runuser -u postgres -- psql -qtAc "SELECT 1 FROM pg_roles WHERE rolname = 'jps2access'" | grep -q 1 ||
    runuser -u postgres -- psql -qc "CREATE ROLE jps2access LOGIN PASSWORD 'jps2access'"
runuser -u postgres -- psql -qtAc "SELECT 1 FROM pg_database WHERE datname = 'jps2access'" | grep -q 1 ||
    runuser -u postgres -- psql -qc "CREATE DATABASE jps2access OWNER jps2access"
PGPASSWORD=jps2access PGOPTIONS="-c client_min_messages=warning" psql -q -h 127.0.0.1 -U jps2access -d jps2access -v ON_ERROR_STOP=1 -f src/Schema.sql

dotnet build tests/Tests.csproj -nologo -v q -clp:NoSummary

case "${1:-test}" in
    start) cd app && exec mono Host.exe "${@:2}" ;;
    test) mono "$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3" -name xunit.console.exe -path '*net48*' | head -n 1)" tests/bin/Tests.dll ;;
esac
