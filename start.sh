#!/usr/bin/env bash
# Starts the SCADA runtime stand-in (127.0.0.1:9100), the web application under fastcgi-mono-server4
# (127.0.0.1:9000) and nginx in front of it (127.0.0.1:8080). Ctrl-C stops all three. Run build.sh first.
set -eu
root=$(cd "$(dirname "$0")" && pwd)
run=$(mktemp -d)
export MONO_IOMAP=all
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/body; fastcgi_temp_path $run/fastcgi; proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi; scgi_temp_path $run/scgi;
  server {
    listen 127.0.0.1:8080;
    root $root/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:9000;
      fastcgi_buffering off;
      fastcgi_read_timeout 300s;
    }
  }
}
CONF
mono "$root/stubs/ScadaRuntime/bin/Debug/net48/ScadaRuntime.exe" 127.0.0.1:9100 "$root/stubs/ScadaRuntime/runtime.json" &
echo $! > "$run/runtime.pids"
fastcgi-mono-server4 --applications=/:"$root/src" --socket=tcp:127.0.0.1:9000 &
echo $! > "$run/fastcgi.pids"
nginx -c "$run/nginx.conf" &
echo $! > "$run/nginx.pids"
trap 'kill $(cat "$run"/*.pids) 2>/dev/null; exit 0' INT TERM
echo "Web engine: http://127.0.0.1:8080/ (pids: $(cat "$run"/*.pids | tr '\n' ' '); Ctrl-C stops)"
wait
