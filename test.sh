#!/usr/bin/env bash
# Prepares MariaDB with the store's database (database/preparar.sh), builds the solution and runs
# the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
bash database/preparar.sh
dotnet build Backend.sln
MONO_IOMAP=all mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Debug/net48/Tests.dll
