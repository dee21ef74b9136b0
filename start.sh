#!/bin/bash
# Builds MobiServer and starts it with the X10 controller stand-in (stubs/) on COM4.
# Hex bytes typed here go to the program as the controller's, e.g. 78 46 41 47 0D.
set -e
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/MobiServer" -v q -nologo
gcc -shared -fPIC -o "$here/stubs/ptyioctl.so" "$here/stubs/ptyioctl.c" -ldl
cd "$here/MobiServer/bin/Debug/net48"
export MONO_IOMAP=all
run=(python3 "$here/stubs/x10controller.py" COM4 env LD_PRELOAD="$here/stubs/ptyioctl.so" mono MobiServer.exe)
if [ -n "$DISPLAY" ]; then exec "${run[@]}"; else exec xvfb-run -a -s "-screen 0 1024x768x24" "${run[@]}"; fi
