#!/usr/bin/env bash
# Stand-in for the USB device (not the real device): plays the device's drive on a folder.
# Usage: stubs/device.sh DIR MODEL VERSION [POWER] [SERIAL]
# DIR/VTDEVICE.TXT holds MODEL, VERSION, SERIAL and POWER (AC or BATTERY). When DIR/REBOOT appears,
# the device goes away (DIR is moved aside) for about two seconds, takes VERSION from
# UPDATE/VERSION.TXT, deletes UPDATE and REBOOT, and comes back at DIR. Stopped, it goes away as when
# it is unplugged; started again, it is a newly plugged device.
set -u
dir=${1%/} model=$2 version=$3 power=${4:-AC} serial=${5:-SN0001}
away="$dir.away"
plug() {
    printf 'MODEL=%s\nVERSION=%s\nSERIAL=%s\nPOWER=%s\n' "$model" "$version" "$serial" "$power" > "$away/VTDEVICE.TXT"
    mv "$away" "$dir"
}
rm -rf "$dir" "$away"
mkdir -p "$away"
plug
trap 'mv "$dir" "$away"; exit 0' INT TERM
while true; do
    if [ -e "$dir/REBOOT" ]; then
        mv "$dir" "$away"
        sleep 2
        if [ -f "$away/UPDATE/VERSION.TXT" ]; then
            version=$(cut -d, -f2 "$away/UPDATE/VERSION.TXT" | tr -d '\r\n')
        fi
        rm -rf "$away/UPDATE" "$away/REBOOT"
        plug
    fi
    sleep 0.2
done
