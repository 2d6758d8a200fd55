#!/bin/bash
# Builds the solution and runs the tests against a fresh database (PostgreSQL behind the SQL
# Server stand-in, with the schema of Seguranca/sql), the PagSeguro stand-in and the partners'
# stand-in.
set -e
cd "$(dirname "$0")"
STATE=${STATE:-/tmp/api-test}
dotnet build API.sln -v q -nologo
dotnet build stubs/PagSeguro -c Release -o stubs/PagSeguro/bin -v q -nologo
dotnet build stubs/Partners -c Release -o stubs/Partners/bin -v q -nologo

stop() {
  kill $(cat "$STATE/pagseguro.pid" "$STATE/partners.pid" 2>/dev/null) 2>/dev/null || true
  bash stubs/SqlServer/down.sh "$STATE"
}
trap stop EXIT
bash stubs/SqlServer/up.sh "$STATE" 14331 54331
dotnet stubs/PagSeguro/bin/PagSeguro.dll --urls http://127.0.0.1:8092 --token token-pagseguro-teste > "$STATE/pagseguro.log" 2>&1 &
echo $! > "$STATE/pagseguro.pid"
dotnet stubs/Partners/bin/Partners.dll --urls http://127.0.0.1:8094 --usuario api --senha segredo --clientId api-teste --hash hash-teste > "$STATE/partners.log" 2>&1 &
echo $! > "$STATE/partners.pid"
for i in $(seq 1 60); do curl -s -o /dev/null http://127.0.0.1:8094/ && curl -s -o /dev/null http://127.0.0.1:8092/ && break; sleep 0.5; done

# The program runs under the Brazilian culture (decimal comma, dd/MM/yyyy dates), as on its servers.
LANG=pt_BR.UTF-8 dotnet test API.sln --no-build -v q -nologo
