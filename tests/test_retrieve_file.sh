# Areas/Archive/RetrieveFile.aspx: files, user photos and company logos from the archive
# stand-in, and the not-found alert.

RETRIEVE_FILE="$SITE/Areas/Archive/RetrieveFile.aspx"

base64_query() {
    printf '%s' "$1" | base64 -w0 | sed 's/+/%2B/g; s/\//%2F/g; s/=/%3D/g'
}

image_size() {
    od -An -tu1 -j16 -N8 | awk '{ print $3 * 256 + $4 "x" $7 * 256 + $8 }'
}

archive_photo() {
    cp "$tests/data/photo.png" "$ARCHIVE/$1"
    echo "$RETRIEVE_FILE?key=$1&filename=$(base64_query photo.png)"
}

test_file_is_sent_as_attachment_with_name_and_mime_type() {
    mkdir -p "$ARCHIVE/docs"
    head -c 3000 /dev/urandom > "$ARCHIVE/docs/report.pdf"
    inner="http://127.0.0.1:8080/alnedex/Areas/Archive/RetrieveFile.aspx?key=1&filename=$(base64_query 'Annual report.pdf')"
    curl -s -D "$work/headers" -o "$work/body" "$RETRIEVE_FILE?key=docs/report.pdf&filename=$(base64_query "$inner")"
    cmp "$work/body" "$ARCHIVE/docs/report.pdf"
    cmp "$REPOSITORY/docs/report.pdf" "$ARCHIVE/docs/report.pdf"
    grep -q '^Content-Disposition: attachment; filename="Annual report.pdf"' "$work/headers"
    grep -q '^Content-Type: application/pdf' "$work/headers"
}

test_user_photo_is_resized_to_location_size() {
    url=$(archive_photo user.png)
    expect "$(curl -s "$url&IsUserImage=true&Location=Profile" | image_size)" 10x5
    for key in RetrieveFile.{1..3} RetrieveStaticFile.{1..3}; do
        cp "$tests/data/photo.png" "$ARCHIVE/$key.png"
        for i in {1..12}; do
            curl -s "$SITE/Areas/Archive/${key%.*}.aspx?key=$key.png&IsUserImage=true&Location=Profile" -o "$work/user$i" &
        done
        wait
        for i in {1..12}; do
            expect "$(image_size < "$work/user$i")" 10x5
        done
    done
}

test_user_photo_is_cropped_to_crop_data() {
    url=$(archive_photo cropped.png)
    crop=$(printf '{"x1":5,"y1":2,"width":16,"height":8,"x2":21,"y2":10}' | sed 's/{/%7B/; s/}/%7D/; s/"/%22/g')
    expect "$(curl -s "$url&IsUserImage=true&Location=Profile&UserImageCropData=$crop" | image_size)" 16x8
}

test_company_logo_is_resized_to_location_size_or_kept() {
    url=$(archive_photo logo.png)
    expect "$(curl -s "$url&IsCompanyImage=true&Location=Header" | image_size)" 20x10
    expect "$(curl -s "$url&IsCompanyImage=true&Location=Nowhere" | image_size)" 40x20
}

test_missing_outside_or_unparsable_request_shows_not_found_alert() {
    url=$(archive_photo alert.png)
    alert="DisplayAlert('Error', 'The requested document was not found.', true, \"GoBackorClose()\", null, null, null);"
    for request in "$RETRIEVE_FILE?key=missing.pdf" "$RETRIEVE_FILE?key=../Web.config" "$url&IsUserImage=true&UserImageCropData=x1y1widthheightx2"; do
        curl -s "$request" > "$work/page"
        grep -qF "$alert" "$work/page"
    done
    grep -q "FileId = missing.pdf" "$LOG"
    grep -q "FileId = ../Web.config" "$LOG"
    script=$(curl -s "$SITE/Areas/Archive/$(sed -n 's/.*src="\(Scripts\/[^"]*\)".*/\1/p' "$work/page")")
    [[ $script == *"function DisplayAlert("* && $script == *"function GoBackorClose("* ]]
}
