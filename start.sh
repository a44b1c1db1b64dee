#!/usr/bin/env bash
# Starts one program from bin/ under Mono: ./start.sh NAME [args] (NAME is the exe's name, e.g. Deployer).
set -u
cd "$(dirname "$0")"
name=${1:?usage: ./start.sh NAME [args]}; shift
exe="bin/$name.exe"
[ -f "$exe" ] || { echo "no $exe: run ./test.sh (or dotnet build Deployer.sln) first" >&2; exit 2; }
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ] && command -v xvfb-run >/dev/null; then
  exec xvfb-run -a -s "-screen 0 1280x1024x24" mono "$exe" "$@"
fi
exec mono "$exe" "$@"
