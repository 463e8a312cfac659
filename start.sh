#!/usr/bin/env bash
# Builds if needed (build.sh) and starts the host stand-in with the sample site and both plug-ins
# (build/SmartClient.exe, stubs/SmartClient/site.xml); the message log goes to build/messages.log.
# Without a display it runs on a virtual one (xvfb-run). Extra arguments go to SmartClient.exe.
set -euo pipefail
cd "$(dirname "$0")"
[ -f build/SmartClient.exe ] && [ -f build/MIPPlugins/DALTEDOR/DALTEDOR.dll ] && [ -f build/MIPPlugins/MibeTo/MibeTo.dll ] || ./build.sh
cd build
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then exec xvfb-run -a -s "-screen 0 1280x1024x24" mono SmartClient.exe "$@"; fi
exec mono SmartClient.exe "$@"
