#!/usr/bin/env bash
# Builds everything and runs the tests under Mono with xunit's console runner.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Game.slnx -c Release -nologo -v quiet
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
out=$(mktemp)
status=0
# the runner's result line decides: a game thread stuck in the network must not hold the run up
timeout 600 mono "$runner" tests/Game.Tests/bin/Release/net48/Game.Tests.dll -parallel none -noshadow -noappdomain "$@" | tee "$out" || true
total=$(grep -oE 'Total: [0-9]+' "$out" | grep -oE '[0-9]+' | tail -1)
failed=$(grep -oE 'Failed: [0-9]+' "$out" | grep -oE '[0-9]+' | tail -1)
errors=$(grep -oE 'Errors: [0-9]+' "$out" | grep -oE '[0-9]+' | tail -1)
echo "tests: $(( ${total:-0} - ${failed:-0} )) passed, $(( ${failed:-0} + ${errors:-0} )) failed"
rm -f "$out"
[ "${total:-0}" -gt 0 ] && [ "${failed:-1}" -eq 0 ] && [ "${errors:-1}" -eq 0 ] || status=1
exit $status
