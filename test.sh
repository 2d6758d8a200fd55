#!/bin/bash
# Builds the solution and runs the tests.
set -e
cd "$(dirname "$0")"
dotnet build API.sln -v q -nologo
dotnet test API.sln --no-build -v q -nologo
