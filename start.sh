#!/bin/bash
# Installs what is missing, starts MariaDB, builds Calmebex and serves it behind nginx.
set -e
cd "$(dirname "$0")"
web=$PWD/src/Calmebex/Calmebex
dpkg -s mono-complete mono-fastcgi-server4 nginx-light mariadb-server curl >/dev/null 2>&1 || {
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mono-fastcgi-server4 nginx-light mariadb-server curl
}
service mariadb start
mysql -uroot -e "CREATE DATABASE IF NOT EXISTS calmebex; CREATE USER IF NOT EXISTS calmebex@localhost IDENTIFIED BY 'calmebex'; GRANT ALL ON calmebex.* TO calmebex@localhost"
mysql -uroot calmebex < $web/App_Data/calmebex.sql
dotnet build $web
cat > /tmp/calmebex-nginx.conf <<END
pid /tmp/calmebex-nginx.pid;
events {}
http {
  server {
    listen 127.0.0.1:8046;
    root $web;
    client_max_body_size 10m;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:9046;
    }
  }
}
END
pkill -f fastcgi-mono-server4 || true
nginx -c /tmp/calmebex-nginx.conf -s stop 2>/dev/null || true
sleep 1
setsid fastcgi-mono-server4 /applications=/:$web /socket=tcp:127.0.0.1:9046 > /tmp/calmebex-fastcgi.log 2>&1 < /dev/null &
nginx -c /tmp/calmebex-nginx.conf > /tmp/calmebex-nginx.log 2>&1
curl -s -o /tmp/calmebex.html --retry 60 --retry-connrefused --retry-delay 2 http://127.0.0.1:8046/
echo "Calmebex is served at http://127.0.0.1:8046/"
