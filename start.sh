#!/usr/bin/env bash
# Builds ModuleCali and starts it against the boards' stand-in (stubs/rig.sh).
# With no display: xvfb-run -a ./start.sh
set -e
root=$(cd "$(dirname "$0")" && pwd)
dotnet build "$root/src/ModuleCali.csproj" -nologo -v q
"$root/stubs/rig.sh" start
trap '"$root/stubs/rig.sh" stop' EXIT
cd "$root/src/bin/Debug/net48"
# 指向本机的虚拟串口
[ -f Param.json ] || echo '{"PowerBoardPort":"/dev/ttyUSB0","JPort":"/dev/ttyUSB1"}' > Param.json
LD_PRELOAD="$root/stubs/ptyline.so" mono ModuleCali.exe
