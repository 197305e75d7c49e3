#!/usr/bin/env bash
# Starts the tool here with the stand-ins: builds it, lays the sample package (stubs/Package) beside
# the exe, starts the device stand-in (stubs/device.sh) on DEVICE_DIR, points DeviceRoot at it and
# runs the tool under Mono (under Xvfb when there is no display).
# Usage: stubs/start.sh [MODEL VERSION [POWER] [SERIAL]]   (default: VT-100 1.0.0)
set -e
cd "$(dirname "$0")/.."
dev=${DEVICE_DIR:-/tmp/vtdevice}
out=src/bin/Debug/net48
dotnet build src -v q -nologo
rm -rf "$out/Package"
cp -r stubs/Package "$out/Package"
sed -i "s|key=\"DeviceRoot\" value=\"[^\"]*\"|key=\"DeviceRoot\" value=\"$dev\"|" "$out/VersionupTool.exe.config"
stubs/device.sh "$dev" "${1:-VT-100}" "${2:-1.0.0}" "${@:3}" &
trap 'kill $!' EXIT
cd "$out"
if [ -n "${DISPLAY:-}" ]; then mono VersionupTool.exe; else xvfb-run -a mono VersionupTool.exe; fi
