#!/bin/sh
# Stand-in for the IR link: builds the LD_PRELOAD library (libirlink.so, beside this script) and
# joins a pty (its link path: $1) to a dock stand-in's TCP port ($2, default 127.0.0.1:5000) with
# socat, again after each close of the port. Run FenviVan with LD_PRELOAD=<this dir>/libirlink.so.
# Usage: irlink.sh /tmp/fenvivan-ir [127.0.0.1:5000]      (build only: irlink.sh --build)
dir=$(cd "$(dirname "$0")" && pwd)
gcc -shared -fPIC -O2 -o "$dir/libirlink.so" "$dir/irlink.c" -ldl || exit 1
[ "$1" = "--build" ] && exit 0
while :; do
    socat PTY,link="$1",raw,echo=0,wait-slave TCP:"${2:-127.0.0.1:5000}"
    sleep 0.2
done
