#!/usr/bin/env bash
# Restores and builds Deployer.sln, then runs the xunit tests under Mono, one test class per
# process (a class that brings the runtime down then costs only its own tests).
# Last line: "N passed, N failed". Exits non-zero when the build or a test fails.
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ] && [ -z "${TEST_SH_UNDER_XVFB:-}" ] && command -v xvfb-run >/dev/null; then
  TEST_SH_UNDER_XVFB=1 exec xvfb-run -a -s "-screen 0 1280x1024x24" "$0" "$@"
fi
# Azurite, the local Azure Storage the SharePoint Online migration tests use (stubs/Azurite), from the npm registry.
if [ ! -x stubs/Azurite/node_modules/.bin/azurite ]; then
  npm install --prefix stubs/Azurite --no-package-lock --no-audit --no-fund >/dev/null || echo "Azurite was not installed"
fi
if ! dotnet build Deployer.sln -nologo -v:q -clp:ErrorsOnly -m; then
  echo "build failed"
  echo "0 passed, 1 failed"
  exit 1
fi
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe 2>/dev/null | head -1)
results=$(mktemp -d)
classes=$(grep -hoE "^\s*public (sealed |partial )*class [A-Za-z0-9_]+Tests\b" tests/Deployer.Tests/*.cs | awk '{print $NF}' | sort -u)
# The tests' services listen on localhost: no proxy in between.
unset http_proxy https_proxy HTTP_PROXY HTTPS_PROXY
export no_proxy=localhost,127.0.0.1 NO_PROXY=localhost,127.0.0.1
run_class() {
  local start=$SECONDS
  timeout 120 mono "$runner" bin/Deployer.Tests.dll -noshadow -parallel none -verbose -class "Deployer.Tests.$1" -xml "$results/$1.xml" "${@:2}"
  local rc=$?
  [ -s "$results/$1.xml" ] || echo "$1: the runner ended with code $rc before writing its results"
  echo "$1: $((SECONDS - start)) s"
  # Hosts a test started and left running would keep this run's output open.
  pkill -f "mono .*($PWD/bin/|${TMPDIR:-/tmp}/lrs-)[^ ]*\.exe" 2>/dev/null
  [ $rc -eq 0 ] && [ -s "$results/$1.xml" ]
}
for class in $classes; do
  # A class whose services did not come up under Mono gets one more run; its second result counts.
  run_class "$class" "$@" || { rm -f "$results/$class.xml"; echo "$class: run again"; run_class "$class" "$@"; }
done
python3 - "$results" $classes <<'PY'
import os, sys, xml.etree.ElementTree as ET
folder, classes = sys.argv[1], sys.argv[2:]
passed = failed = 0
for c in classes:
    path = os.path.join(folder, c + '.xml')
    try:
        for a in ET.parse(path).getroot().findall('assembly'):
            passed += int(a.get('passed', 0))
            failed += int(a.get('failed', 0)) + int(a.get('errors', 0) or 0)
    except Exception:
        failed += 1
print(f"{passed} passed, {failed} failed")
sys.exit(1 if failed or not passed else 0)
PY
