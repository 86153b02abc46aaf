#!/usr/bin/env bash
# Stand-in for the Windows registry's HKEY_CLASSES_ROOT\.ext "Content Type" values, which
# the archive pages read for a file's MIME type: fills the folder given (Mono's
# MONO_REGISTRY_PATH) from Debian's /etc/mime.types (package media-types).
set -euo pipefail
root="$1/ClassesRoot"
awk '!/^#/ && NF > 1 { for (i = 2; i <= NF; i++) print $i, $1 }' /etc/mime.types |
while read -r ext type; do
    mkdir -p "$root/.$ext"
    printf '<values><value name="Content Type" type="string">%s</value></values>\n' "$type" > "$root/.$ext/values.xml"
done
