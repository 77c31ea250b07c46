#!/usr/bin/env bash
# Builds everything, starts the stand-ins (back-end server on 127.0.0.1:5080, printers on
# 127.0.0.5 and 127.0.0.6) and then, as asked:
#   bash run.sh test      runs the tests (the default)
#   bash run.sh service   runs the service under mono-service, signed in as a user of the
#                         server's data, and shows the server's log and the readings it stores
# The stand-ins are stopped on exit.
set -eu
cd "$(dirname "$0")"
mode=${1:-test}

need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v snmpd >/dev/null || need="$need snmpd"
if [ -n "$need" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi
export MONO_IOMAP=all
dotnet build PelneNo.sln

run=$(mktemp -d)
pids=""
trap 'kill $pids 2>/dev/null; wait 2>/dev/null; rm -rf "$run"' EXIT
cp stubs/server/data.json "$run/"
touch "$run/readings.log"
mono stubs/server/bin/Debug/net48/PelneNoServer.exe 5080 "$run/data.json" >"$run/server.log" 2>&1 &
pids="$!"
for printer in colour mono; do
  SNMP_PERSISTENT_DIR="$run/$printer" snmpd -f -Lo -C -c "stubs/printers/$printer.conf" -p "$run/$printer.pid" >"$run/$printer.log" 2>&1 &
  pids="$pids $!"
done
for i in $(seq 50); do
  curl -s -X POST -d '{"referrer":"client"}' http://127.0.0.1:5080/settings >/dev/null && break
  sleep 0.2
done

if [ "$mode" = service ]; then
  # The UUID of alice@example.com, as the client stores it on sign-in.
  csharp -e 'Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\PelneNo").SetValue("UUID", "7d3f5b2a-1c4e-4f8a-9b6d-2e0a1c3b5d7f");'
  mono-service --no-daemon -l:"$run/service.lock" PelneNoService/bin/Debug/net48/PelneNoService.exe &
  pids="$pids $!"
  tail -f "$run/server.log" "$run/readings.log"
else
  PELNENO_RUN="$run" dotnet test PelneNo.sln --no-build
fi
