# Shared by start.sh and test.sh (sourced): installs what is missing, builds, starts every part on
# 127.0.0.1 and stops them again. Settings (environment), with their defaults:
#   SABAD_PORT=8080     nginx: the service is http://127.0.0.1:$SABAD_PORT/BuyApp.asmx
#   FASTCGI_PORT=9000   mono-fastcgi-server4, behind nginx
#   STANDIN_PORT=1433   SQL Server stand-in (stubs/SqlServer); Web.config's DataBaseServer names this port
#   PG_PORT=5433        PostgreSQL cluster made anew at each start, database sabaddb from src/SabadDB/SabadDB.sql
#   SMS_OUTBOX=run/sms-outbox.txt   outbox of the ParsGreen SMS stand-in (stubs/ParsGreen)
set -euo pipefail
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
RUN=$ROOT/run
APP=$ROOT/src/SabadWebService/SabadWebService
export SABAD_PORT=${SABAD_PORT:-8080} FASTCGI_PORT=${FASTCGI_PORT:-9000} STANDIN_PORT=${STANDIN_PORT:-1433} PG_PORT=${PG_PORT:-5433}
export SMS_OUTBOX=${SMS_OUTBOX:-$RUN/sms-outbox.txt}
export STANDIN_PG=${STANDIN_PG:-Host=127.0.0.1;Port=$PG_PORT;Username=postgres;Database=sabaddb}
PIDS=()
PGDATA=
PG_BIN=
AS_PG=() # PostgreSQL does not run as root: as the postgres user then

install_missing() {
    local missing=()
    command -v mcs >/dev/null || missing+=(mono-devel)
    command -v fastcgi-mono-server4 >/dev/null || missing+=(mono-fastcgi-server4)
    command -v nginx >/dev/null || missing+=(nginx-light)
    command -v curl >/dev/null || missing+=(curl)
    ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || missing+=(postgresql)
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
    fi
}

build() {
    dotnet build "$APP/SabadWebService.csproj" -nologo -v q
    dotnet build "$ROOT/stubs/SqlServer/SqlServer.csproj" -nologo -v q
}

wait_port() { # port, what
    for _ in $(seq 1 60); do
        (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 1
    done
    echo "$2 did not start on port $1" >&2
    return 1
}

start_postgres() {
    PG_BIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
    PGDATA=$(mktemp -d /tmp/sabad-pg.XXXXXX)
    if [ "$(id -u)" = 0 ]; then chown postgres "$PGDATA"; AS_PG=(runuser -u postgres --); fi
    (cd /tmp && "${AS_PG[@]}" "$PG_BIN/initdb" -D "$PGDATA" -A trust -U postgres -E UTF8 --locale=C >/dev/null)
    (cd /tmp && "${AS_PG[@]}" "$PG_BIN/pg_ctl" -D "$PGDATA" -l "$PGDATA/server.log" -w \
        -o "-p $PG_PORT -k $PGDATA -c listen_addresses=127.0.0.1" start >/dev/null)
    psql -h 127.0.0.1 -p "$PG_PORT" -U postgres -qc 'CREATE DATABASE sabaddb'
    psql -h 127.0.0.1 -p "$PG_PORT" -U postgres -d sabaddb -v ON_ERROR_STOP=1 -q -f "$ROOT/src/SabadDB/SabadDB.sql" >/dev/null
}

start_all() {
    mkdir -p "$RUN"
    install_missing
    build
    start_postgres
    dotnet "$ROOT/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" >"$RUN/standin.log" 2>&1 &
    PIDS+=($!)
    wait_port "$STANDIN_PORT" "SQL Server stand-in"
    fastcgi-mono-server4 /applications=/:"$APP" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" >"$RUN/fastcgi.log" 2>&1 &
    PIDS+=($!)
    sed -e "s/8080/$SABAD_PORT/; s/9000/$FASTCGI_PORT/" "$ROOT/scripts/nginx.conf" >"$RUN/nginx.conf"
    nginx -p "$ROOT/" -c run/nginx.conf &
    PIDS+=($!)
    wait_port "$SABAD_PORT" nginx
    # the first request compiles the service's page: wait for it
    for _ in $(seq 1 120); do
        curl -sf -o /dev/null "http://127.0.0.1:$SABAD_PORT/BuyApp.asmx?WSDL" && return 0
        sleep 1
    done
    echo "the service does not answer: see $RUN/fastcgi.log" >&2
    return 1
}

stop_all() {
    for pid in "${PIDS[@]}"; do kill "$pid" 2>/dev/null || true; done
    if [ -n "$PGDATA" ]; then
        (cd /tmp && "${AS_PG[@]}" "$PG_BIN/pg_ctl" -D "$PGDATA" -m fast stop >/dev/null) || true
        rm -rf "$PGDATA"
    fi
    wait 2>/dev/null || true
}
