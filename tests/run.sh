#!/usr/bin/env bash
# Builds the programs and their tests, then runs the tests under Mono and Xvfb against the local
# PostgreSQL (user postgres, password in PGPASSWORD, default "postgres").
set -eu
cd "$(dirname "$0")/.."
projects="001_TimingShared/Announcer.csproj 002_LiveTiming/LiveTiming.csproj"
tests="Announcer.Tests LiveTiming.Tests"
for p in $projects; do dotnet build -nologo -v q -clp:NoSummary "$p"; done
for t in $tests; do dotnet build -nologo -v q -clp:NoSummary "tests/$t/$t.csproj"; done
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
for t in $tests; do
  xvfb-run -a mono "$runner" "tests/$t/bin/Debug/net48/$t.dll" -parallel none -noappdomain > "/tmp/$t.log" 2>&1 || status=1
  grep -E '^\s+(\S+ \[FAIL\]|Total:)|^\s{6}' "/tmp/$t.log" | grep -v '^\s*[0-9]\{4\}-' || true
  grep -E 'Total: ' "/tmp/$t.log" || { cat "/tmp/$t.log"; status=1; }
done
cat /tmp/*.Tests.log | awk '/Total: /{gsub(",",""); for(i=1;i<=NF;i++){if($i=="Total:")t+=$(i+1); if($i=="Failed:")f+=$(i+1); if($i=="Errors:")f+=$(i+1)}} END{print t-f " passed, " f " failed"}'
exit $status
