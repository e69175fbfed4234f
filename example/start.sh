#!/usr/bin/env bash
# Builds, starts the stand-in application server on localhost:${PORT:-8765}, runs the example against it
# as user $1 with password $2 (users of stubs/AppServer/AppServer.sql), then ends the stand-in.
set -eu
cd "$(dirname "$0")/.."
dotnet build KNmLiptuBD.slnx -nologo -v q
port=${PORT:-8765}
coproc server { exec mono stubs/AppServer/bin/Debug/net48/AppServer.exe "$port"; }
read -r line <&"${server[0]}"
echo "$line"
status=0
mono example/bin/Debug/net48/Example.exe localhost "$port" "$1" "$2" items || status=$?
kill "$server_PID"
exit "$status"
