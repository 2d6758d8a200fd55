#!/bin/bash
# Builds the solution and runs the tests against a fresh database (PostgreSQL behind the SQL
# Server stand-in, with the schema of 002_Seguranca/sql) and the PagSeguro stand-in.
set -e
cd "$(dirname "$0")"
STATE=${STATE:-/tmp/api-test}
dotnet build API.sln -v q -nologo
dotnet build stubs/PagSeguro -c Release -o stubs/PagSeguro/bin -v q -nologo

stop() {
  kill $(cat "$STATE/pagseguro.pid" 2>/dev/null) 2>/dev/null || true
  bash stubs/SqlServer/down.sh "$STATE"
}
trap stop EXIT
bash stubs/SqlServer/up.sh "$STATE" 14331 54331
dotnet stubs/PagSeguro/bin/PagSeguro.dll --urls http://127.0.0.1:8092 --token token-pagseguro-teste > "$STATE/pagseguro.log" 2>&1 &
echo $! > "$STATE/pagseguro.pid"

# The program runs under the Brazilian culture (decimal comma, dd/MM/yyyy dates), as on its servers.
LANG=pt_BR.UTF-8 dotnet test API.sln --no-build -v q -nologo
