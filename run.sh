#!/usr/bin/env bash
# Builds the app with its stand-ins, starts the portal stand-in in the background and the phone stand-in
# (stubs/Phone: type help) in the foreground; the portal stops when the phone quits.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/Phone/Phone.csproj -nologo -v q -clp:ErrorsOnly
dotnet build stubs/Portal/Portal.csproj -nologo -v q -clp:ErrorsOnly
source stubs/env.sh
dotnet stubs/Portal/bin/Debug/net10.0/Portal.dll >/tmp/garberex-portal.log 2>&1 &
pid=$!
trap 'kill "$pid" 2>/dev/null || true' EXIT
for _ in $(seq 50); do
    (exec 3<>"/dev/tcp/127.0.0.1/${PORTAL_PORT:-443}") 2>/dev/null && break
    sleep 0.2
done
dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll "$@"
