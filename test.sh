#!/usr/bin/env bash
# Builds everything and runs the tests under Mono; ends with a line "tests: N passed, N failed, N skipped".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build tests/BraleTro.Tests/BraleTro.Tests.csproj || exit 1
export MONO_IOMAP=all
out=$(mktemp)
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/BraleTro.Tests/bin/Debug/net48/BraleTro.Tests.dll -noshadow | tee "$out"
status=${PIPESTATUS[0]}
read -r total errors failed skipped < <(sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$out")
rm -f "$out"
echo "tests: $((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"
exit "$status"
