#!/usr/bin/env bash
# Builds every part of Halt and the native stand-in, then runs the tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
gcc -shared -fPIC -Wall -O2 -o stubs/iphlpapi/libiphlpapi.so stubs/iphlpapi/iphlpapi.c
dotnet build Halt.sln -c Release -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
xvfb-run -a mono "$runner" tests/Halt.Tests/bin/Release/net48/Halt.Tests.dll -noappdomain | tee /tmp/halt-tests.log || status=$?
# the plain closing line: N passed, N failed
awk '/Total: /{gsub(",","");for(i=1;i<=NF;i++){if($i=="Total:")t=$(i+1);if($i=="Failed:")f=$(i+1);if($i=="Errors:")e=$(i+1)}} END{if(t!="")print t-f-e " passed, " f+e " failed"}' /tmp/halt-tests.log
exit $status
