#!/usr/bin/env bash
# Builds everything and runs all tests under Xvfb; the tests start and stop the stand-in server.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build stubs/WelnoTixStubServer -v q -nologo
dotnet build WelnoTix.slnx -v q -nologo
xvfb-run -a dotnet test WelnoTix.slnx --no-build -nologo --blame-hang-timeout 5m "$@"
