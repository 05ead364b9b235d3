#!/bin/bash
# Builds every project of All.sln and runs the xunit tests under Mono and Xvfb.
cd "$(dirname "$0")"
dotnet build All.sln || exit 1
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
log=$(mktemp)
MONO_IOMAP=all xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Debug/net48/Tests.dll 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
summary=$(grep -oE "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" "$log" | tail -1)
read -r total errors failed skipped <<< "$(echo "$summary" | grep -oE "[0-9]+" | tr '\n' ' ')"
echo "$((${total:-0} - ${errors:-0} - ${failed:-0} - ${skipped:-0})) passed, $((${failed:-0} + ${errors:-0})) failed"
[ -n "$summary" ] || rc=1
exit $rc
