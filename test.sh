#!/usr/bin/env bash
# Builds every project and runs every test assembly under Mono; the last line is "N passed, N failed".
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build All.slnx -c Release -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
passed=0; failed=0; rc=0; fails=$(mktemp)
# Where this user may, the tests run in a network namespace of their own that holds only loopback,
# so the machine's own address (which the SLP listeners bind to) is 127.0.0.1.
ns=(); unshare -n true 2>/dev/null && ns=(unshare -n bash -c 'ip link set lo up && exec "$@"' --)
for dll in tests/*/bin/Release/net48/*.Tests.dll; do
  xml=$(mktemp)
  "${ns[@]}" mono "$runner" "$dll" -noshadow -xml "$xml" || rc=1
  read p f < <(python3 -c "import sys,xml.etree.ElementTree as E
r=E.parse(sys.argv[1]).getroot();a=r.findall('assembly')
[print('FAILED', t.get('name'), '-', (t.findtext('failure/message') or '').strip()[:300], file=sys.stderr) for t in r.iter('test') if t.get('result')=='Fail']
print(sum(int(x.get('passed',0)) for x in a), sum(int(x.get('failed',0))+int(x.get('errors',0)) for x in a))" "$xml" 2>>"$fails" || echo "0 1")
  passed=$((passed+p)); failed=$((failed+f)); rm -f "$xml"
done
[ "$failed" -eq 0 ] || rc=1
cat "$fails"; rm -f "$fails"  # the failed tests, last, where a shortened log still shows them
echo "$passed passed, $failed failed"
exit $rc
