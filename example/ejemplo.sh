#!/usr/bin/env bash
# Prepares MariaDB with the store's database and the example's data, builds the example and runs
# it with the arguments given: <sistema> <idSucursal> <codigo> <descripcion> <unidad> <claveSat>.
set -euo pipefail
cd "$(dirname "$0")/.."
bash database/preparar.sh
mysql -uroot ferreteria < database/ejemplo.sql
dotnet build example/Ejemplo.csproj
MONO_IOMAP=all mono example/bin/Debug/net48/Ejemplo.exe "$@"
