#!/usr/bin/env bash
# Stand-in for a printer: a private CUPS daemon (Debian cups-daemon) with one queue whose device
# is a file. Usage: stubs/printer.sh <folder>  — prints the PID of cupsd; point programs at it
# with CUPS_SERVER=<folder>/cups.sock; `lpstat -W completed -o` lists the printed jobs.
set -euo pipefail
dir=$(realpath "$1")
mkdir -p "$dir/spool" "$dir/cache" "$dir/state" "$dir/log" "$dir/ppd"
chmod 777 "$dir"
cat > "$dir/cupsd.conf" <<CONF
Listen $dir/cups.sock
LogLevel warn
<Location />
  Order allow,deny
  Allow all
</Location>
<Location /admin>
  Order allow,deny
  Allow all
</Location>
CONF
cat > "$dir/cups-files.conf" <<CONF
FileDevice Yes
ServerRoot $dir
RequestRoot $dir/spool
CacheDir $dir/cache
StateDir $dir/state
ErrorLog $dir/log/error_log
AccessLog $dir/log/access_log
PageLog $dir/log/page_log
TempDir $dir/spool
CONF
cupsd -f -c "$dir/cupsd.conf" -s "$dir/cups-files.conf" >/dev/null 2>&1 &
pid=$!
for _ in $(seq 50); do [ -S "$dir/cups.sock" ] && break; sleep 0.1; done
CUPS_SERVER="$dir/cups.sock" lpadmin -p FenviVanPrinter -E -v "file:$dir/printed.prn" -m raw 2>/dev/null \
  || CUPS_SERVER="$dir/cups.sock" lpadmin -p FenviVanPrinter -E -v "file:$dir/printed.prn"
CUPS_SERVER="$dir/cups.sock" lpadmin -d FenviVanPrinter
echo "$pid"
