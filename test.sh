#!/usr/bin/env bash
# Restores and builds everything, makes the portal's certificate, and runs every test.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build GarbeRex.slnx -clp:ErrorsOnly -v q
source stubs/env.sh
set +e
dotnet test tests/AppTests/AppTests.csproj --no-build 2>&1 | tee /tmp/garberex-test.log
rc=${PIPESTATUS[0]}
set -e
summary=$(grep -E 'Failed: +[0-9]+, Passed: +[0-9]+' /tmp/garberex-test.log | tail -n 1)
passed=$(sed -E 's/.*Passed: +([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: +([0-9]+).*/\1/' <<<"$summary")
echo "${passed:-0} passed, ${failed:-0} failed"
exit "$rc"
