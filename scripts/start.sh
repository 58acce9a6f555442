#!/usr/bin/env bash
# Starts what the application needs and the application itself on 127.0.0.1: PostgreSQL,
# the directory (Samba AD), fastcgi-mono-server4 with the app, and nginx in front of it.
# The port is the one of the ApiBaseUrl setting in src/Web.config.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=$root/run
port=$(grep -oP 'key="ApiBaseUrl" value="http://127\.0\.0\.1:\K[0-9]+' "$root/src/Web.config")
fcgi=$((port + 1000))
mkdir -p "$run/tmp" "$run/nginx"
bash "$root/scripts/db.sh"
bash "$root/scripts/directory.sh"
[ -f "$root/src/bin/Indicadores.dll" ] || dotnet build "$root/src/Indicadores.csproj"
if ! (exec 3<>/dev/tcp/127.0.0.1/$fcgi) 2>/dev/null; then
  arch=$(uname -m | sed 's/x86_64/x64/;s/aarch64/arm64/')
  TMPDIR=$run/tmp MONO_IOMAP=all LD_LIBRARY_PATH=$root/src/bin/$arch \
    setsid fastcgi-mono-server4 --applications=/:"$root/src" --socket=tcp:127.0.0.1:$fcgi \
    --printlog=true > "$run/fastcgi.log" 2>&1 < /dev/null &
  echo $! > "$run/fastcgi.pid"
fi
cat > "$run/nginx/nginx.conf" <<CONF
daemon on;
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events {}
http {
  access_log $run/nginx/access.log;
  client_body_temp_path $run/nginx/body;
  fastcgi_temp_path $run/nginx/fastcgi;
  proxy_temp_path $run/nginx/proxy;
  uwsgi_temp_path $run/nginx/uwsgi;
  scgi_temp_path $run/nginx/scgi;
  client_max_body_size 50m;
  server {
    listen 127.0.0.1:$port;
    root $root/src;
    location /node_modules/ { }
    location / {
      fastcgi_pass 127.0.0.1:$fcgi;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
[ -f "$run/nginx/nginx.pid" ] && kill -0 "$(cat "$run/nginx/nginx.pid")" 2>/dev/null || nginx -c "$run/nginx/nginx.conf"
for i in $(seq 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/AppUser/Login" || true)
  [ "$code" = 200 ] && { echo "Indicadores: http://127.0.0.1:$port/"; exit 0; }
  sleep 1
done
echo "the application did not answer; see $run/fastcgi.log" >&2
exit 1
