#!/usr/bin/env bash
# Starts, in the background, the services that the tests and the example call:
# the SQL Server stand-in stubs/tds_server.py on 127.0.0.1:1433, with its SQLite files in .services/sql,
# and Debian's aiosmtpd SMTP server on 127.0.0.1:2525, which stores each message in the Maildir .services/mail.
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
if ! listening 2525; then
  nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox .services/mail \
    > .services/smtp.log 2>&1 &
fi

for _ in $(seq 50); do
  listening 1433 && listening 2525 && exit 0
  sleep 0.2
done
echo "a service did not start: see .services/tds_server.log and .services/smtp.log" >&2
exit 1
