#!/usr/bin/env bash
# Starts the app: the backend stand-in (stubs/Server) on a free 127.0.0.1 port, then the phone stand-in
# (stubs/Host) pointed at it, reading commands from this terminal; the server stops when the app quits.
# Arguments go to the host: [--data FOLDER] [--location LAT,LNG].
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/Server -v q -nologo >&2
dotnet build stubs/Host -v q -nologo >&2
out=$(mktemp)
dotnet stubs/Server/bin/Debug/net10.0/Server.dll 0 >"$out" &
server=$!
trap 'kill $server 2>/dev/null; rm -f "$out"' EXIT
until url=$(head -n 1 "$out") && [ -n "$url" ]; do
	kill -0 $server 2>/dev/null || { echo "the server did not start" >&2; exit 1; }
	sleep 0.2
done
dotnet stubs/Host/bin/Debug/net10.0/Host.dll --api "$url" "$@"
