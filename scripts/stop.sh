#!/usr/bin/env bash
# Stops nginx, the application and the directory started by scripts/start.sh.
root=$(cd "$(dirname "$0")/.." && pwd)
run=$root/run
[ -f "$run/nginx/nginx.pid" ] && nginx -c "$run/nginx/nginx.conf" -s stop 2>/dev/null
[ -f "$run/fastcgi.pid" ] && kill -- -"$(cat "$run/fastcgi.pid")" 2>/dev/null
rm -f "$run/fastcgi.pid"
bash "$root/scripts/directory.sh" stop
exit 0
