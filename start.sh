#!/usr/bin/env bash
# Starts the game server stand-in and then the game (host/), which reads commands on standard input.
# Usage: ./start.sh [--port N] [host options, e.g. --save DIR]
set -euo pipefail
cd "$(dirname "$0")"
port=8980
if [ "${1:-}" = "--port" ]; then port=$2; shift 2; fi
dotnet build Obnerix.slnx -nologo -v q -clp:ErrorsOnly >&2
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll --port "$port" >&2 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
for i in $(seq 1 50); do
	(exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null && break
	sleep 0.2
done
dotnet host/bin/Debug/net10.0/Host.dll --server "http://127.0.0.1:$port/" "$@"
