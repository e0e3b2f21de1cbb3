#!/usr/bin/env bash
# Builds the site, lays the stand-in data where it is missing (all of it anew with --fresh) and serves the
# site by fastcgi-mono-server4 behind nginx on 127.0.0.1:$PORT (8080 unless set) until Ctrl-C.
set -euo pipefail
cd "$(dirname "$0")"
site=$PWD/src/V_12_5_Gateway_v1_0_8/www
data=$site/App_Data
port=${PORT:-8080}
[ "${1:-}" = "--fresh" ] && rm -rf "$data"
dotnet build src/SYRALIX.csproj -nologo -v q -clp:ErrorsOnly
mkdir -p "$data"
for db in aspnetdb OpcDbGateway ProcessDB ArchiveDB; do
  [ -f "$data/$db.sqlite" ] || sqlite3 "$data/$db.sqlite" < "stubs/data/$db.sql"
done
sqlite3 "$data/OpcDbGateway.sqlite" "UPDATE SyncControllerRoot SET Root_Location = '$data/Gateway' WHERE ID = 1"
if [ ! -d "$data/Gateway/LOG" ]; then
  mkdir -p "$data/Gateway/LOG"
  for log in stubs/data/LOG/*.log; do   # oldest first: the Logs page lists the newest first
    cp "$log" "$data/Gateway/LOG/" && sleep 1
  done
fi
run=$(mktemp -d)
chmod 755 "$run"
sed -e "s|@PORT@|$port|; s|@SITE@|$site|; s|@RUN@|$run|" src/V_12_5_Gateway_v1_0_8/nginx.conf > "$run/nginx.conf"
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
(umask 0; MONO_IOMAP=all exec fastcgi-mono-server4 /applications=/:"$site" /socket=unix:"$run/fastcgi.socket" /loglevels=Standard) &
nginx -c "$run/nginx.conf" -p "$run" &
echo "SYRALIX web on http://127.0.0.1:$port/"
wait
