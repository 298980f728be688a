#!/usr/bin/env bash
# Builds the programs and their tests, then runs the tests under Mono and Xvfb against the local
# PostgreSQL (user postgres, password in PGPASSWORD, default "postgres").
set -eu
cd "$(dirname "$0")/.."
projects="001_TimingShared/Announcer.csproj 002_LiveTiming/LiveTiming.csproj 003_Timing/Timing.csproj"
tests="Announcer.Tests LiveTiming.Tests Timing.Tests"
for p in $projects; do dotnet build -nologo -v q -clp:NoSummary "$p"; done
for t in $tests; do dotnet build -nologo -v q -clp:NoSummary "tests/$t/$t.csproj"; done
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
for t in $tests; do
  log="/tmp/$t.log"
  # The programs end their listening threads by exiting, so the runner is ended once it has
  # printed its summary.
  setsid xvfb-run -a mono "$runner" "tests/$t/bin/Debug/net48/$t.dll" -parallel none -noappdomain > "$log" 2>&1 &
  pid=$!
  for i in $(seq 1200); do
    kill -0 $pid 2>/dev/null && ! grep -q 'Total: ' "$log" || break
    sleep 1
  done
  sleep 1
  kill -- -$pid 2>/dev/null || true
  wait $pid 2>/dev/null || true
  grep -E '\[FAIL\]' -A12 "$log" | grep -v '^\s*[0-9]\{4\}-\|^\s\s*[a-z]*=' || true
  grep -E 'Total: [0-9]+, Errors: 0, Failed: 0,' "$log" || { tail -20 "$log"; status=1; }
done
cat /tmp/*.Tests.log | awk '/Total: /{gsub(",",""); for(i=1;i<=NF;i++){if($i=="Total:")t+=$(i+1); if($i=="Failed:")f+=$(i+1); if($i=="Errors:")f+=$(i+1)}} END{print t-f " passed, " f " failed"}'
exit $status
