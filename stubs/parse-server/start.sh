#!/usr/bin/env bash
# Starts the real Parse Server (npm package parse-server) on PostgreSQL from Debian, both in the background
# on this machine, installing what is missing; returns once the server answers. Settings: PARSE_APP_ID,
# PARSE_MASTER_KEY, PARSE_DB_PASSWORD.
set -euo pipefail
cd "$(dirname "$0")"
: "${PARSE_APP_ID:=ballgame}" "${PARSE_MASTER_KEY:=ballgame-master}" "${PARSE_DB_PASSWORD:=ballgame}"
health=http://127.0.0.1:1337/parse/health
curl -sf "$health" >/dev/null && exit 0

command -v pg_lsclusters >/dev/null || { apt-get update && apt-get install -y postgresql; }
[ -d node_modules ] || npm ci --no-audit --no-fund
pg_isready -q -h 127.0.0.1 || service postgresql start
until pg_isready -q -h 127.0.0.1; do sleep 1; done
echo "ALTER ROLE postgres PASSWORD :'password'" | su postgres -c "psql -q -v password='$PARSE_DB_PASSWORD'"
su postgres -c "psql -lqtA" | cut -d'|' -f1 | grep -qx ballgame || su postgres -c "createdb ballgame"

nohup node_modules/.bin/parse-server --appId "$PARSE_APP_ID" --masterKey "$PARSE_MASTER_KEY" \
	--databaseURI "postgres://postgres:$PARSE_DB_PASSWORD@127.0.0.1:5432/ballgame" --cloud cloud/main.js \
	--host 127.0.0.1 --port 1337 --mountPath /parse --allowClientClassCreation true > parse-server.log 2>&1 &
for i in $(seq 60); do
	curl -sf "$health" >/dev/null && exit 0
	sleep 1
done
cat parse-server.log
exit 1
