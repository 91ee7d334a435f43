#!/usr/bin/env bash
# Builds Parts.sln, runs the net10.0 tests, then the net48 WinForms tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build Parts.sln -c Debug
dotnet test tests/UnitTests/UnitTests.csproj -c Debug --no-build

winforms=tests/WinFormsTests/bin/Debug/net48/WinFormsTests.dll
if [ -f tests/WinFormsTests/WinFormsTests.csproj ]; then
    runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
    xvfb-run -a mono "$runner" "$winforms"
fi
