#!/usr/bin/env bash
# Starts the app: the backend stand-in (stubs/Server) on a free 127.0.0.1 port, then the phone stand-in
# (stubs/Host) pointed at it, reading commands from this terminal; the server stops when the app quits.
# Arguments go to the host: [--data FOLDER] [--location LAT,LNG] [--app-version VERSION].
set -euo pipefail
cd "$(dirname "$0")"
out=$(mktemp)
urlfile=$(mktemp)
trap 'rm -f "$out" "$urlfile"' EXIT
echo "building..." >&2
for project in stubs/Server stubs/Host; do
	dotnet build "$project" -v q -nologo >"$out" 2>&1 || { cat "$out" >&2; exit 1; }
done
dotnet stubs/Server/bin/Debug/net10.0/Server.dll 0 >"$urlfile" &
server=$!
trap 'kill $server 2>/dev/null; rm -f "$out" "$urlfile"' EXIT
until url=$(head -n 1 "$urlfile") && [ -n "$url" ]; do
	kill -0 $server 2>/dev/null || { echo "the server did not start" >&2; exit 1; }
	sleep 0.2
done
dotnet stubs/Host/bin/Debug/net10.0/Host.dll --api "$url" "$@"
