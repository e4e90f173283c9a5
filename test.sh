#!/usr/bin/env bash
# Builds ModuleCali and runs its tests against the boards' stand-in (stubs/rig.sh).
set -e
root=$(cd "$(dirname "$0")" && pwd)
"$root/stubs/rig.sh" start "${RIG_LOG:-/tmp/modulecali-rig.log}"
trap '"$root/stubs/rig.sh" stop' EXIT
# The form test needs a display, so the tests run in Xvfb.
xvfb-run -a env LD_PRELOAD="$root/stubs/ptyline.so" dotnet test "$root/tests/ModuleCali.Tests"
