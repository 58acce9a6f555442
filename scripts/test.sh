#!/usr/bin/env bash
# Builds the application and the tests, starts everything, runs the tests and stops.
set -uo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/src/Indicadores.csproj" || exit 1
dotnet build "$root/tests/Indicadores.Tests/Indicadores.Tests.csproj" || exit 1
bash "$root/scripts/start.sh" || { bash "$root/scripts/stop.sh"; exit 1; }
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools" -name xunit.console.exe | grep net48 | head -1)
mono "$runner" "$root/tests/Indicadores.Tests/bin/Debug/net48/Indicadores.Tests.dll" -parallel none
rc=$?
bash "$root/scripts/stop.sh"
exit $rc
