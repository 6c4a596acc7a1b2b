#!/bin/bash
# Builds everything and runs all tests under Mono and Xvfb; prints "N passed, N failed".
cd "$(dirname "$0")/.."
set -o pipefail
dotnet build All.sln -v q -nologo -clp:ErrorsOnly || exit 1
# The runner is the entry program: beside the tests, its folder holds Exif/ as PhotoSelector's does
cp ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/* tests/bin/Debug/net48/ || exit 1
runner=tests/bin/Debug/net48/xunit.console.exe
export MONO_IOMAP=all
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow -parallel none | tee /tmp/xunit.out
rc=$?
totals=$(grep -E '^=== TEST EXECUTION SUMMARY|Total: ' /tmp/xunit.out | tail -1)
total=$(echo "$totals" | sed -n 's/.*Total: \([0-9]*\).*/\1/p')
failed=$(echo "$totals" | sed -n 's/.*Failed: \([0-9]*\).*/\1/p')
errors=$(echo "$totals" | sed -n 's/.*Errors: \([0-9]*\).*/\1/p')
skipped=$(echo "$totals" | sed -n 's/.*Skipped: \([0-9]*\).*/\1/p')
echo "$(( ${total:-0} - ${failed:-0} - ${skipped:-0} )) passed, $(( ${failed:-0} + ${errors:-0} )) failed"
exit $rc
