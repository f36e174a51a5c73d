#!/usr/bin/env bash
# Builds and starts sollaVel (ws://127.0.0.1:2356) under Mono, with the stand-ins from stubs/:
# the stand-in server (portal file API, declaration service, Cloud CA) on 127.0.0.1:18080, data in $DATA,
# and, when the store has none, a software certificate standing in for the USB token.
set -e
cd "$(dirname "$0")"
DATA=${DATA:-$HOME/sollavel-data}
dotnet build -v q sollaVel/sollaVel.csproj
dotnet build -v q stubs/Server
mkdir -p ~/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run
certmgr -list -c My | grep "Subject Name" >/dev/null || stubs/make-cert.sh "Token User" "$DATA/token"
if [ -z "$DISPLAY" ]; then
  export DISPLAY=:99
  pgrep -x Xvfb >/dev/null || (Xvfb :99 -screen 0 1280x1024x24 &>/dev/null &)
  sleep 1
fi
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --data "$DATA" &
trap 'kill $!' EXIT
echo "portal files: $DATA/files   stored dossiers: $DATA/store"
mono sollaVel/bin/Debug/net48/sollaVel.exe
