#!/usr/bin/env bash
# Builds AlneDex.Web.Public and serves it at http://127.0.0.1:8080/alnedex/ (nginx in front of
# fastcgi-mono-server4), with the archive stand-in serving the folder given (default: archive/).
# Ends, and stops all that it started, on Ctrl-C or TERM.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
site="$root/src/AlneDex.Web.Public"
mkdir -p "${1:-$root/archive}" "$site/App_Data"
archive=$(cd "${1:-$root/archive}" && pwd)
run=$(mktemp -d)

dotnet build "$site" -nologo -v q
dotnet build "$root/stubs/ArchiveService" -nologo -v q -o "$run/ArchiveService"
"$root/stubs/mime-registry.sh" "$run/registry"

pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM

dotnet "$run/ArchiveService/ArchiveService.dll" "$archive" http://127.0.0.1:8091/ &
pids+=($!)

(cd "$site" && MONO_REGISTRY_PATH="$run/registry" exec fastcgi-mono-server4 /applications=/alnedex:"$site" /socket=tcp:127.0.0.1:9091) &
pids+=($!)

cat > "$run/nginx.conf" <<CONF
user root;
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    server {
        listen 127.0.0.1:8080;
        root $site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9091;
        }
    }
}
CONF
nginx -p "$run" -c "$run/nginx.conf" &
pids+=($!)

echo "AlneDex.Web.Public: http://127.0.0.1:8080/alnedex/"
wait
