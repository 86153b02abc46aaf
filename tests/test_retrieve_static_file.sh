# Areas/Archive/RetrieveStaticFile.aspx: a stale local copy is replaced by the archive's.

test_stale_copy_is_replaced_only_with_location() {
    mkdir -p "$REPOSITORY"
    echo "archive version" > "$ARCHIVE/static.txt"
    echo "stale version" > "$REPOSITORY/static.txt"
    static_file="$SITE/Areas/Archive/RetrieveStaticFile.aspx?key=static.txt"
    expect "$(curl -s "$static_file")" "stale version"
    expect "$(curl -s "$static_file&Location=Public")" "archive version"
    expect "$(cat "$REPOSITORY/static.txt")" "archive version"
}
