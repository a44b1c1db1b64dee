#!/usr/bin/env bash
# Restores and builds Deployer.sln, then runs the xunit tests under Mono.
# Last line: "N passed, N failed". Exits non-zero when the build or a test fails.
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
if ! dotnet build Deployer.sln -nologo -v:q -clp:ErrorsOnly -m; then
  echo "build failed"
  echo "0 passed, 1 failed"
  exit 1
fi
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe 2>/dev/null | head -1)
results=$(mktemp -d)
run() { mono "$runner" bin/Deployer.Tests.dll -noshadow -parallel none -xml "$results/results.xml" "$@"; }
if [ -z "${DISPLAY:-}" ] && command -v xvfb-run >/dev/null; then
  xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" bin/Deployer.Tests.dll -noshadow -parallel none -xml "$results/results.xml" "$@"
else
  run "$@"
fi
rc=$?
# Hosts a test started and left running would keep this run's output open.
pkill -f "mono .*$PWD/bin/[^ ]*\.exe" 2>/dev/null
python3 - "$results/results.xml" "$rc" <<'PY'
import sys, xml.etree.ElementTree as ET
try:
    root = ET.parse(sys.argv[1]).getroot()
    a = root.findall('assembly')
    passed = sum(int(x.get('passed', 0)) for x in a)
    failed = sum(int(x.get('failed', 0)) + int(x.get('errors', 0) or 0) for x in a)
except Exception:
    passed, failed = 0, 1
if passed + failed == 0 or int(sys.argv[2]) not in (0, 1):
    failed = max(failed, 1)
print(f"{passed} passed, {failed} failed")
sys.exit(1 if failed else 0)
PY
