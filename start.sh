#!/usr/bin/env bash
# Starts the stand-in server and the stand-in phone with the app; the server ends when the phone quits.
# Commands for the phone come from standard input (or: ./start.sh < script.txt).
set -euo pipefail
cd "$(dirname "$0")"
port="${GCB_PORT:-8888}"
dotnet build stubs/device/device.csproj -v q -nologo >/dev/null
dotnet build stubs/server/server.csproj -v q -nologo >/dev/null
dotnet run --no-build --project stubs/server -- --urls "http://127.0.0.1:$port" >/dev/null 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
for _ in $(seq 1 100); do
    (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.2
done
GCB_API_URL="http://127.0.0.1:$port" dotnet run --no-build --project stubs/device 2>/dev/null
