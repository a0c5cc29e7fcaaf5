#!/usr/bin/env bash
# Builds every project of the solution and runs every test project under tests/:
# net10.0 ones with `dotnet test`, net48 ones under Mono with the xunit console runner.
# Ends with the line "N passed, N failed"; exits non-zero when the build or a test fails.
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Ixdalin.Vms.slnx -nologo -v minimal -clp:ErrorsOnly || exit 1

xunit_console=$(find "$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3" -name xunit.console.exe -path '*net48*' | head -1)
passed=0; failed=0; status=0
for project in tests/*/*.csproj; do
  name=$(basename "$project" .csproj); folder=$(dirname "$project")
  if grep -q '<TargetFramework>net48</TargetFramework>' "$project"; then
    output=$(cd "$folder/bin/Debug/net48" && ${TEST_DISPLAY_RUNNER:-} mono "$xunit_console" "$name.dll" -noshadow -parallel none 2>&1) || status=1
    echo "$output"
    summary=$(grep -oE 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+' <<<"$output" | tail -1)
    total=$(sed -E 's/Total: ([0-9]+).*/\1/' <<<"$summary"); bad=$(sed -E 's/.*Failed: ([0-9]+)/\1/' <<<"$summary")
    errors=$(sed -E 's/.*Errors: ([0-9]+),.*/\1/' <<<"$summary")
    [ -n "$summary" ] || { total=0; bad=1; errors=0; status=1; }
    passed=$((passed + total - bad - errors)); failed=$((failed + bad + errors))
  else
    output=$(dotnet test "$project" --no-build -nologo 2>&1) || status=1
    echo "$output"
    summary=$(grep -oE 'Failed: +[0-9]+, Passed: +[0-9]+' <<<"$output" | tail -1)
    [ -n "$summary" ] || { summary="Failed: 1, Passed: 0"; status=1; }
    failed=$((failed + $(sed -E 's/Failed: +([0-9]+).*/\1/' <<<"$summary")))
    passed=$((passed + $(sed -E 's/.*Passed: +([0-9]+)/\1/' <<<"$summary")))
  fi
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] && exit $status || exit 1
