#!/usr/bin/env bash
# Builds (build.sh), then runs the xunit tests under Mono on a virtual X display; the exit code is the result.
# Extra arguments go to xunit.console, e.g. ./test.sh -class PluginTests.SmokeTests
set -euo pipefail
cd "$(dirname "$0")"
./build.sh
export MONO_IOMAP=all
rc=0
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  build/PluginTests.dll -noshadow -parallel none "$@" | tee build/test.log || rc=$?
# the plain closing line: N passed, N failed
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' build/test.log | awk '{print $1-$2-$3 " passed, " $2+$3 " failed"}'
exit $rc
