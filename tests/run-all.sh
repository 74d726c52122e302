#!/usr/bin/env bash
# Builds everything, starts the SQL Server stand-in (fresh database) and the site, runs all tests,
# stops what it started and prints "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build PELVORIA.slnx -v q -nologo || exit 1
work=$(mktemp -d)
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port 1433 --db "$work/pelvoria.db" > "$work/sql.log" 2>&1 &
sql=$!
for i in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 1; done
bash Pelvoria.Web/site.sh start 8080 || { kill $sql; exit 1; }
dotnet test tests/Pelvoria.Tests/Pelvoria.Tests.csproj --no-build 2>&1 | tee "$work/test.log"
rc=${PIPESTATUS[0]}
bash Pelvoria.Web/site.sh stop 8080
kill $sql 2>/dev/null
summary=$(grep -E "Failed: +[0-9]+, Passed: +[0-9]+" "$work/test.log" | tail -1)
passed=$(echo "$summary" | sed -E 's/.*Passed: +([0-9]+).*/\1/'); failed=$(echo "$summary" | sed -E 's/.*Failed: +([0-9]+),.*/\1/')
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$rc" -eq 0 ] && [ -n "$summary" ]
