#!/usr/bin/env bash
# WcfNoMoreAds on this machine (as root): ./run.sh start | stop | test
set -euo pipefail
cd "$(dirname "$0")"
PORT=8090              # the site: http://127.0.0.1:$PORT/Service1.svc
FASTCGI=127.0.0.1:9000 # between nginx and fastcgi-mono-server4
RUN=/tmp/WcfNoMoreAds  # the site's folder, pid files, logs
URL=http://127.0.0.1:$PORT/Service1.svc
PRICE_URL=$(sed -n 's/.*key="PriceUrl" value="\([^"]*\)".*/\1/p' src/Web.config)

start() {
  dotnet build -nologo -v q
  service postgresql start
  su postgres -c psql <<'SQL'
SELECT 'CREATE ROLE nomoreads LOGIN PASSWORD ''nomoreads''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'nomoreads')\gexec
SELECT 'CREATE DATABASE nomoreads OWNER nomoreads' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'nomoreads')\gexec
SQL
  PGPASSWORD=nomoreads psql -q -h 127.0.0.1 -U nomoreads nomoreads -f src/schema.sql
  rm -rf $RUN/site && mkdir -p $RUN/site
  cp src/Service1.svc src/Web.config $RUN/site/ && cp -r src/bin/Debug/net48 $RUN/site/bin
  dotnet stubs/PriceService/bin/Debug/net10.0/PriceService.dll "$PRICE_URL" > $RUN/price.log 2>&1 &
  echo $! > $RUN/price.pid
  fastcgi-mono-server4 /applications=/:$RUN/site /socket=tcp:$FASTCGI > $RUN/fastcgi.log 2>&1 &
  echo $! > $RUN/fastcgi.pid
  cat > $RUN/nginx.conf <<EOF
pid $RUN/nginx.pid;
error_log $RUN/nginx.log;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:$PORT;
    root $RUN/site;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass $FASTCGI;
    }
  }
}
EOF
  nginx -c $RUN/nginx.conf
  for _ in $(seq 60); do
    curl -sf -o /dev/null "$URL" && break
    sleep 1
  done
  echo "WcfNoMoreAds: $URL"
}

stop() {
  for name in nginx fastcgi price; do
    [ -f $RUN/$name.pid ] && kill "$(cat $RUN/$name.pid)" 2>/dev/null || true
    rm -f $RUN/$name.pid
  done
}

case "${1:-}" in
  start) start ;;
  stop) stop ;;
  test) trap stop EXIT; start; SERVICE_URL=$URL dotnet test --no-build ;;
  *) echo "usage: $0 start | stop | test" >&2; exit 2 ;;
esac
