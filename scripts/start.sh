#!/usr/bin/env bash
# Builds and starts the service with every part it needs, on 127.0.0.1, until stopped (Ctrl-C).
. "$(dirname "$0")/services.sh"
trap stop_all EXIT
trap 'exit 0' INT TERM
start_all
echo "Serving http://127.0.0.1:$SABAD_PORT/BuyApp.asmx (SMS outbox: $SMS_OUTBOX). Ctrl-C stops."
wait
