#!/usr/bin/env bash
# Builds the solution, then runs each test assembly with xunit's console runner under Mono and
# Xvfb, in a throw-away HOME so that settings, registry (~/.mono) and theme files leave no trace.
# Ends with "N passed, N failed"; exits non-zero when the build or a test fails.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build AlroVik.slnx
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner="${packages%/}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
log=$(mktemp)
trap 'rm -f "$log"' EXIT
total=0 failed=0 skipped=0 status=0
for dll in tests/*/bin/Debug/net48/*.Tests.dll; do
    home=$(mktemp -d)   # each assembly starts as a new user: no settings, registry or themes
    env -u XDG_CONFIG_HOME -u XDG_DATA_HOME HOME="$home" MONO_IOMAP=all timeout 900 \
        xvfb-run -a mono "$runner" "$dll" -noshadow 2>&1 | tee "$log" || status=1
    rm -rf "$home"
    counts=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$log" | tail -1 | tr -dc '0-9,')
    if [ -z "$counts" ]; then
        failed=$((failed + 1)) status=1   # the runner gave no summary: count the assembly as failed
        continue
    fi
    IFS=, read -r t e f s <<< "$counts"
    total=$((total + t)) failed=$((failed + e + f)) skipped=$((skipped + s))
done
[ "$failed" -eq 0 ] || status=1
echo "$((total - failed - skipped)) passed, $failed failed"
exit $status
