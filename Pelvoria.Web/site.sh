#!/usr/bin/env bash
# Starts or stops the PELVORIA web site: fastcgi-mono-server4 (the ASP.NET host) behind nginx on
# 127.0.0.1:PORT (default 8080; fastcgi listens on PORT+1000). Build first: dotnet build Pelvoria.Web.
#   Pelvoria.Web/site.sh start [PORT]    returns once the site answers
#   Pelvoria.Web/site.sh stop [PORT]
set -u
site=$(cd "$(dirname "$0")" && pwd)
port=${2:-8080}
run=/tmp/pelvoria-web-$port
case "${1:-}" in
start)
    [ -f "$site/bin/Pelvoria.Web.dll" ] || { echo "build first: dotnet build $site"; exit 1; }
    cp "$site/../stubs/SignIn/SignIn.aspx" "$site/SignIn.aspx"
    mkdir -p "$run"
    sed -e "s|@PORT@|$port|g" -e "s|@FCGI@|$((port + 1000))|g" -e "s|@RUN@|$run|g" "$site/nginx.conf" > "$run/nginx.conf"
    nohup fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$((port + 1000)) > "$run/fastcgi.log" 2>&1 &
    echo $! > "$run/fastcgi.pid"
    nginx -c "$run/nginx.conf" -p "$run" -e "$run/nginx-error.log" || exit 1
    # The first request compiles the markup: wait until the sign-in page answers.
    for i in $(seq 120); do
        [ "$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/SignIn.aspx")" = 200 ] && { echo "PELVORIA site on http://127.0.0.1:$port/"; exit 0; }
        sleep 1
    done
    echo "site did not answer; see $run/fastcgi.log"; exit 1 ;;
stop)
    [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")"
    [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")"
    rm -f "$run/nginx.pid" "$run/fastcgi.pid" ;;
*)
    echo "usage: $0 start|stop [PORT]"; exit 2 ;;
esac
