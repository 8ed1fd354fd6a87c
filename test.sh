#!/usr/bin/env bash
# Builds everything and runs every test under Mono, in a HOME of its own, with the back-office
# stand-ins on 127.0.0.1 and an X display for the clipboard. Exits non-zero when anything fails.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Security.slnx -c Release -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export HOME="$(mktemp -d)"
unset XDG_DATA_HOME XDG_CONFIG_HOME XDG_DOCUMENTS_DIR XDG_DESKTOP_DIR
mkdir -p "$HOME/.local/share"
python3 stubs/backoffice/server.py --port 18018 2>/dev/null & main=$!
python3 stubs/backoffice/server.py --port 18019 --trial stubs/backoffice/trial.txt 2>/dev/null & trial=$!
trap 'kill $main $trial' EXIT
sleep 1
set +e
xvfb-run -a mono "$runner" tests/Security.Tests/bin/Release/net48/Security.Tests.dll -noshadow 2>&1 | tee "$HOME/xunit.log"
rc=${PIPESTATUS[0]}
read -r total errors failed skipped < <(grep -oE 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' "$HOME/xunit.log" | tr -c '0-9\n' ' ')
echo "$((${total:-0} - ${errors:-0} - ${failed:-0} - ${skipped:-0})) passed, $((${errors:-0} + ${failed:-0})) failed, ${skipped:-0} skipped"
exit $rc
