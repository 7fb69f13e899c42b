#!/usr/bin/env bash
# Starts the backend stand-in (unless one already answers on https://localhost:5443) and then the
# app in the phone stand-in against it. Extra arguments go to the phone stand-in (e.g. --script FILE).
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/Backend/devcert.sh >/dev/null
dotnet build AlveNia.sln -c Release -v q -nologo >/dev/null
mkdir -p data
if ! curl -s -o /dev/null https://localhost:5443/time; then
  dotnet stubs/Backend/bin/Release/net10.0/Backend.dll >data/backend.log 2>&1 &
  until grep -q "Backend listening on" data/backend.log; do sleep 0.5; done
  echo "Backend stand-in started; the PINs it sends by SMS are in data/backend.log"
fi
API_SERVER_URL=https://localhost:5443/ dotnet stubs/Host/bin/Release/net10.0/Host.dll --data data/phone "$@"
