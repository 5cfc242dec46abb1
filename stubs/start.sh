#!/usr/bin/env bash
# Builds FenviVan and starts it on this machine with its stand-ins: two docks (127.0.0.1 and
# 127.0.0.2), the IR link to the first, the DockServer (127.0.0.1:8080), an SMTP sink
# (127.0.0.1:2525) and a printer queue. They work on copies in /tmp/fenvivan*, so the checkout
# stays as it is. Closing the window stops them all.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"
dotnet build FenviVan.sln -nologo -v q
run=/tmp/fenvivan
rm -rf "$run" /tmp/fenvivan-key
mkdir -p "$run/uploads" "$run/mail"
cp -r stubs/UsbKey /tmp/fenvivan-key
cp -r stubs/DockDrive1 "$run/dock1"
cp -r stubs/DockDrive2 "$run/dock2"

pids=()
cleanup() {
    for pid in "${pids[@]}"; do kill -- "$pid" 2>/dev/null || true; done
}
trap cleanup EXIT
mono stubs/DockStandIn/bin/Debug/net48/DockStandIn.exe "$run/dock1" 127.0.0.1 5000 5001 > "$run/dock1.log" 2>&1 & pids+=($!)
mono stubs/DockStandIn/bin/Debug/net48/DockStandIn.exe "$run/dock2" 127.0.0.2 5000 5001 > "$run/dock2.log" 2>&1 & pids+=($!)
mono stubs/DockServerStandIn/bin/Debug/net48/DockServerStandIn.exe user pass "$run/uploads" "$run/mail" 8080 > "$run/dockserver.log" 2>&1 & pids+=($!)
python3 -m smtpd -n -c DebuggingServer 127.0.0.1:2525 > "$run/smtp.log" 2>&1 & pids+=($!)
stubs/irlink/irlink.sh --build
setsid stubs/irlink/irlink.sh /tmp/fenvivan-ir 127.0.0.1:5000 > "$run/irlink.log" 2>&1 & pids+=(-$!)
pids+=("$(stubs/printer.sh "$run/cups")")

bin=FenviVan/bin/Debug/net48
cp stubs/FenviVan.exe.config "$bin/FenviVan.exe.config"
cd "$bin"
CUPS_SERVER="$run/cups/cups.sock" LD_PRELOAD="$root/stubs/irlink/libirlink.so" MONO_IOMAP=all mono FenviVan.exe
