#!/usr/bin/env bash
# Starts the web API server replacement on 127.0.0.1:5080, then the app on the device stand-in.
# Actions are read from standard input, one a line (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/Server/Server.csproj -v q -nologo >&2
dotnet build stubs/Launcher/Launcher.csproj -v q -nologo >&2
dotnet run --no-build --project stubs/Server -- --urls http://127.0.0.1:5080 >/dev/null 2>&1 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
for i in $(seq 100); do
  (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null && break
  sleep 0.2
done
dotnet run --no-build --project stubs/Launcher
