#!/usr/bin/env bash
# Builds (build.sh), then runs the xunit tests under Mono on a virtual X display; the exit code is the result.
# Extra arguments go to xunit.console, e.g. ./test.sh -class PluginTests.SmokeTests
set -euo pipefail
cd "$(dirname "$0")"
./build.sh
export MONO_IOMAP=all
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  build/PluginTests.dll -noshadow -parallel none "$@"
