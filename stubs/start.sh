#!/usr/bin/env bash
# Start script for the stand-ins: builds them and the program, makes the serial line (a socat
# pseudo-terminal pair: /tmp/ec2726-port for the program, /tmp/ec2726-meter for the meter
# stand-in), starts the meter stand-in with stubs/meter.txt and then the program, both with the
# modem-line stand-in loaded. In the program: Настройки -> Связь, type /tmp/ec2726-port, ОК.
set -e
cd "$(dirname "$0")/.."
gcc -shared -fPIC -o stubs/modemlines.so stubs/modemlines.c -ldl
dotnet build src -v q -nologo
dotnet build stubs -v q -nologo
export LD_PRELOAD="$PWD/stubs/modemlines.so"
socat pty,raw,echo=0,link=/tmp/ec2726-port pty,raw,echo=0,link=/tmp/ec2726-meter &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
while [ ! -e /tmp/ec2726-meter ] || [ ! -e /tmp/ec2726-port ]; do sleep 0.1; done
mono stubs/bin/Debug/net48/MeterStandIn.exe /tmp/ec2726-meter stubs/meter.txt &
mono src/bin/Debug/net48/EC2726.exe
