#!/usr/bin/env bash
# Starts, in the background, the services that the tests and the example call:
# the SQL Server stand-in stubs/tds_server.py on 127.0.0.1:1433, with its SQLite files in .services/sql.
# The unchanged connection strings name sqlhost.example: /etc/hosts points it at this machine.
set -eu
cd "$(dirname "$0")/.."
grep -q '[[:space:]]sqlhost\.example' /etc/hosts || echo '127.0.0.1 sqlhost.example' >> /etc/hosts

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

mkdir -p .services/sql
if ! listening 1433; then
  rm -f .services/sql/*.db
  nohup /usr/bin/python3 stubs/tds_server.py src/Database .services/sql > .services/tds_server.log 2>&1 &
fi

for _ in $(seq 50); do
  listening 1433 && exit 0
  sleep 0.2
done
echo "the SQL Server stand-in did not start: see .services/tds_server.log" >&2
exit 1
