#!/usr/bin/env bash
# Stand-in for the boards' wiring: builds the pty shim and the rig, starts two virtual serial
# lines (socat) and the rig (the two boards), and stops exactly those processes again.
#   rig.sh start [log]   program ends: /dev/ttyUSB0 power board, /dev/ttyUSB1 J board
#   rig.sh stop
set -e
here=$(cd "$(dirname "$0")" && pwd)
run=${RIG_RUN:-/tmp/modulecali-rig}

case "$1" in
start)
    mkdir -p "$run"
    gcc -shared -fPIC -o "$here/ptyline.so" "$here/ptyline.c" -ldl
    dotnet build "$here/Rig/Rig.csproj" -nologo -v q > "$run/build.log" || { cat "$run/build.log"; exit 1; }
    rm -f "$run/power" "$run/j"
    for line in /dev/ttyUSB0 /dev/ttyUSB1; do [ ! -L "$line" ] || rm "$line"; done
    socat pty,link=/dev/ttyUSB0,raw,echo=0 pty,link="$run/power",raw,echo=0 &
    echo $! > "$run/pids"
    socat pty,link=/dev/ttyUSB1,raw,echo=0 pty,link="$run/j",raw,echo=0 &
    echo $! >> "$run/pids"
    for i in $(seq 50); do
        [ -e "$run/power" ] && [ -e "$run/j" ] && [ -e /dev/ttyUSB0 ] && [ -e /dev/ttyUSB1 ] && break
        sleep 0.1
    done
    mono "$here/Rig/bin/Debug/net48/Rig.exe" "$run/power" "$run/j" > "${2:-/dev/stdout}" 2>&1 &
    echo $! >> "$run/pids"
    ;;
stop)
    [ -f "$run/pids" ] && kill $(cat "$run/pids") 2> /dev/null || true
    rm -f "$run/pids"
    ;;
*)
    echo "usage: $0 start [log] | stop" >&2
    exit 2
    ;;
esac
