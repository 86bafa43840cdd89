#!/usr/bin/env bash
# Builds and starts the service with every part it needs, on 127.0.0.1, runs the tests against it, stops it.
. "$(dirname "$0")/services.sh"
trap stop_all EXIT
start_all
dotnet test "$ROOT/tests/SabadTests.csproj" -nologo
