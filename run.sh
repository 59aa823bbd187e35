#!/usr/bin/env bash
# TL-connect Edit on this machine.
#   ./run.sh start  installs the Debian packages that are missing, starts PostgreSQL, creates the database from
#                   db/postgres.sql, builds, starts the TLAPI stand-in, Mono's FastCGI server and nginx, prints the URL
#   ./run.sh test   the same, then the tests in tests/
set -euo pipefail
cd "$(dirname "$0")"
SITE=$PWD/src/TL-connect_Edit
RUN=$PWD/.run
KEY=3f6c1e0a9b2d4c7e8f1a2b3c4d5e6f70
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

missing=$(for p in postgresql nginx-light mono-fastcgi-server4 mono-devel python3-pytest python3-requests; do
    dpkg -s $p >/dev/null 2>&1 || echo $p; done)
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

service postgresql start
pg() { su postgres -c "psql -qtAc \"$1\""; }
[ "$(pg "SELECT 1 FROM pg_roles WHERE rolname='tlconnect'")" = 1 ] || pg "CREATE ROLE tlconnect LOGIN PASSWORD 'tlconnect'"
[ "$(pg "SELECT 1 FROM pg_database WHERE datname='tlconnect'")" = 1 ] || pg "CREATE DATABASE tlconnect OWNER tlconnect"
PGPASSWORD=tlconnect psql -q -h 127.0.0.1 -U tlconnect -d tlconnect -f db/postgres.sql

dotnet build src/TL-connect_Edit -v q
dotnet build stubs/Tlapi -v q -o "$RUN/tlapi"

# stop what an earlier start left running
mkdir -p "$RUN/tmp"
for f in "$RUN"/*.pid; do
    [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null || true
    rm -f "$f"
done
sleep 1

setsid nohup dotnet "$RUN/tlapi/Tlapi.dll" 5080 "$KEY" > "$RUN/tlapi.log" 2>&1 &
echo $! > "$RUN/tlapi.pid"
setsid nohup fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:9000 > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
sed "s#@SITE@#$SITE#" conf/nginx.conf > "$RUN/nginx.conf"
nginx -p "$RUN/" -c "$RUN/nginx.conf"

for i in $(seq 60); do
    curl -sf -o /dev/null http://127.0.0.1:8080/About.aspx && break
    sleep 2
done
echo "TL-connect Edit: http://127.0.0.1:8080/Default.aspx?dokID=8c2f4a10-5d3e-4b7a-9f21-0a1b2c3d4e01&apikey=$KEY"

if [ "${1:-start}" = test ]; then
    /usr/bin/python3 -m pytest -q tests
fi
