#!/bin/bash
# Starts one part with the API stand-in of stubs/: ./start.sh 001 (main site) or ./start.sh 002 (portal frame).
# The site is served by fastcgi-mono-server4 behind nginx on 127.0.0.1; Ctrl+C stops all three.
set -e
root=$(cd "$(dirname "$0")" && pwd)
case "$1" in
    001) project=001_Solrania/Solrania.csproj; site=$root/001_Solrania/src/Solrania/WebUI ;;
    002) project=002_portframe/portframe.csproj; site=$root/002_portframe/src ;;
    *) echo "usage: $0 001|002" >&2; exit 2 ;;
esac
n=${1:1}
run=$(mktemp -d)
dotnet build "$root/$project" -nologo -v q
dotnet build "$root/stubs/ApiStub.csproj" -nologo -v q -o "$root/stubs/bin/out"
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit' INT TERM
dotnet "$root/stubs/bin/out/ApiStub.dll" --urls "http://127.0.0.1:50$n" &
MONO_IOMAP=all fastcgi-mono-server4 --applications="/:$site" --socket="tcp:127.0.0.1:90$n" &
cat > "$run/nginx.conf" <<EOF
user root;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/body;
    client_max_body_size 50m;
    server {
        listen 127.0.0.1:80$n;
        root $site;
        location / {
            fastcgi_pass 127.0.0.1:90$n;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
EOF
nginx -c "$run/nginx.conf" -g "daemon off;" &
echo "started: http://127.0.0.1:80$n/"
wait
