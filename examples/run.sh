#!/usr/bin/env bash
# Builds and starts the stand-in server on 127.0.0.1 and the example host program on the display
# from the environment (DISPLAY); stops the server when the example closes.
# Arguments go to the example, e.g. "en" for English.
set -euo pipefail
cd "$(dirname "$0")/.."
port="${WELNOTIX_PORT:-5080}"
dotnet build stubs/WelnoTixStubServer -v q -nologo
dotnet build examples/WelnoTix.Example -v q -nologo
dotnet stubs/WelnoTixStubServer/bin/Debug/net10.0/WelnoTixStubServer.dll --urls "http://127.0.0.1:$port" --CodeFile "$PWD/email-codes.txt" --Logging:LogLevel:Default=Warning &
server=$!
trap 'kill $server 2>/dev/null' EXIT
WELNOTIX_SERVER_URL="http://127.0.0.1:$port" mono examples/WelnoTix.Example/bin/Debug/net48/WelnoTix.Example.exe "$@"
