#!/usr/bin/env bash
# Starts the site with start.sh on an archive folder made here, runs the test_* functions of
# tests/test_*.sh against it and prints "N passed, N failed"; exits non-zero on a failure.
set -u
tests=$(cd "$(dirname "$0")" && pwd)
site_root="$tests/../src/AlneDex.Web.Public"
work=$(mktemp -d)
export ARCHIVE="$work/archive" REPOSITORY="$site_root/App_Data/Repository" LOG="$site_root/App_Data/AlneDex.log"
export SITE=http://127.0.0.1:8080/alnedex
mkdir -p "$ARCHIVE"
rm -rf "$REPOSITORY" "$LOG"
cp "$tests/Probe.aspx" "$site_root/"

"$tests/../start.sh" "$ARCHIVE" > "$work/start.log" 2>&1 &
started=$!
trap 'kill $started; wait $started; rm -f "$site_root/Probe.aspx"; rm -rf "$work"' EXIT

for _ in $(seq 180); do
    [ "$(curl -s -o /dev/null -w '%{http_code}' "$SITE/Probe.aspx")" = 200 ] && break
    kill -0 $started 2>/dev/null || { cat "$work/start.log"; echo "0 passed, 1 failed"; exit 1; }
    sleep 1
done

expect() {
    [ "$1" = "$2" ] || { echo "    expected '$2', got '$1'"; return 1; }
}

passed=0 failed=0
for file in "$tests"/test_*.sh; do
    source "$file"
done
for test in $(declare -F | awk '$3 ~ /^test_/ { print $3 }'); do
    (set -e; $test)
    if [ $? -eq 0 ]; then
        passed=$((passed + 1)); echo "ok   $test"
    else
        failed=$((failed + 1)); echo "FAIL $test"
    fi
done

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
