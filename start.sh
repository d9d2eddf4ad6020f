#!/usr/bin/env bash
# Starts Dalnovia here: the booking-server stand-in (stubs/DalnoviaApi) on 127.0.0.1 and the phone
# stand-in (stubs/DalnoviaHost) wired to it. Settings: DALNOVIA_PORT (default 5077) and DALNOVIA_PREFS
# (the phone's preferences file, default ~/.dalnovia/preferences.json).
set -euo pipefail
cd "$(dirname "$0")"
port="${DALNOVIA_PORT:-5077}"
dotnet build stubs/DalnoviaApi -nologo -v q >&2
dotnet build stubs/DalnoviaHost -nologo -v q >&2
dotnet stubs/DalnoviaApi/bin/Debug/net10.0/DalnoviaApi.dll --urls "http://127.0.0.1:$port" >/dev/null &
api=$!
trap 'kill $api 2>/dev/null' EXIT
for _ in $(seq 1 100); do
  (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
  sleep 0.1
done
DALNOVIA_API_URL="http://127.0.0.1:$port/api/" DALNOVIA_PARTNER_URL="http://127.0.0.1:$port/partner/api/" \
  dotnet stubs/DalnoviaHost/bin/Debug/net10.0/DalnoviaHost.dll
