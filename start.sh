#!/bin/bash
# Starts the program on loopback: PostgreSQL and the SQL Server stand-in with the schema loaded,
# the stand-in for PagSeguro's public-key service, the partners' stand-in (Travel Compositor,
# Portal/FenvaVex, Turpag), the ASP.NET host (fastcgi-mono-server4) with API, and nginx in front
# of it. Prints the base URL and stops everything on Ctrl-C.
set -e
cd "$(dirname "$0")"
ROOT=$(pwd)
STATE=${STATE:-/tmp/api-run}
HTTP_PORT=${HTTP_PORT:-8080}
rm -rf "$STATE"; mkdir -p "$STATE"
dotnet build API.sln -v q -nologo

stop() {
  kill $(cat "$STATE/web.pids" 2>/dev/null) 2>/dev/null || true
  bash stubs/SqlServer/down.sh "$STATE"
}
trap stop EXIT
trap 'exit 0' INT TERM

bash stubs/SqlServer/up.sh "$STATE" 14330 54330

[ -f stubs/PagSeguro/bin/PagSeguro.dll ] || dotnet build stubs/PagSeguro -c Release -o stubs/PagSeguro/bin -v q -nologo
dotnet stubs/PagSeguro/bin/PagSeguro.dll --urls http://127.0.0.1:8091 --token token-pagseguro-local > "$STATE/pagseguro.log" 2>&1 &
echo $! >> "$STATE/web.pids"

[ -f stubs/Partners/bin/Partners.dll ] || dotnet build stubs/Partners -c Release -o stubs/Partners/bin -v q -nologo
dotnet stubs/Partners/bin/Partners.dll --urls http://127.0.0.1:8093 --usuario api --senha senha-local --clientId api-local --hash hash-local > "$STATE/partners.log" 2>&1 &
echo $! >> "$STATE/web.pids"

# The program runs under the Brazilian culture (decimal comma, dd/MM/yyyy dates), as on its servers.
LANG=pt_BR.UTF-8 MONO_IOMAP=all fastcgi-mono-server4 --applications=/:"$ROOT/API" --socket=tcp:127.0.0.1:9000 \
  --logfile="$STATE/fastcgi.log" --loglevels=Standard > "$STATE/fastcgi.out" 2>&1 &
echo $! >> "$STATE/web.pids"

cat > "$STATE/nginx.conf" <<CONF
daemon off;
pid $STATE/nginx.pid;
error_log $STATE/nginx-error.log;
events {}
http {
  access_log $STATE/nginx-access.log;
  client_body_temp_path $STATE/nginx-body;
  fastcgi_temp_path $STATE/nginx-fastcgi;
  proxy_temp_path $STATE/nginx-proxy;
  uwsgi_temp_path $STATE/nginx-uwsgi;
  scgi_temp_path $STATE/nginx-scgi;
  # A request without a body (a plain GET) is passed on with a length of 0, as IIS does.
  map \$content_length \$tamanho_do_corpo { "" 0; default \$content_length; }
  server {
    listen 127.0.0.1:$HTTP_PORT;
    location / {
      root $ROOT/API;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param CONTENT_LENGTH \$tamanho_do_corpo;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF
nginx -c "$STATE/nginx.conf" &
echo $! >> "$STATE/web.pids"

for i in $(seq 1 60); do
  curl -s -o /dev/null "http://127.0.0.1:$HTTP_PORT/" && break
  sleep 1
done
echo "API at http://127.0.0.1:$HTTP_PORT/ (Ctrl-C stops it)"
wait
