#!/usr/bin/env bash
# Runs the example after ./test.sh has built everything: starts the back-office stand-in on
# 127.0.0.1:18018, points the Windows folders the scanners read at folders under ./example-data,
# runs example/Example with the vault password given here, then stops the stand-in.
set -euo pipefail
cd "$(dirname "$0")"
[ $# -eq 1 ] || { echo "usage: ./example.sh <vault password>" >&2; exit 2; }
python3 stubs/backoffice/server.py --port 18018 2>/dev/null & server=$!
trap 'kill $server' EXIT
sleep 1
data="$PWD/example-data"
mkdir -p "$data/appdata" "$data/localappdata" "$data/windir/Temp" "$HOME/.local/share"
appdata="$data/appdata" LOCALAPPDATA="$data/localappdata" windir="$data/windir" \
  mono example/Example/bin/Release/net48/Example.exe "$1"
