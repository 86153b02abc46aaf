# MvcApplication (Global.asax.cs): the trailing-slash redirect, session start, the log;
# and the pages' head helpers, through tests/Probe.aspx.

probe() {
    curl -s "${@:2}" "$SITE/Probe.aspx$1" | grep -E '^[A-Za-z]+='
}

test_application_root_redirects_to_trailing_slash() {
    [[ $(curl -s -o /dev/null -w '%{http_code} %{redirect_url}' "$SITE") =~ ^30[12]\ http://127\.0\.0\.1(:8080)?/alnedex/$ ]]
}

test_session_start_takes_skin_language_and_culture_from_query() {
    user=$(probe "?SkinName=Blue&currentLanguage=pt&currentCulture=pt-PT")
    expect "$(echo $user)" "UserCode=SYSTEM CompanyCode=FENLALIO LoginSkinCode=Blue OriginalSkinCode=Blue CurrentLanguage=pt DefaultLanguage=pt CultureCode=pt-PT CurrentCompanyName=Fenlalio"
}

test_session_start_takes_browser_language_in_list() {
    expect "$(probe "" -H 'Accept-Language: pt;q=0.8,en' | grep -c '=pt$')" 3
    expect "$(probe "" -H 'Accept-Language: fr-CA,en;q=0.5' | grep -c '=fr$')" 3
}

test_session_start_falls_back_to_master_language() {
    user=$(probe "" -H 'Accept-Language: de-DE')
    expect "$(echo "$user" | grep -E '^(CurrentLanguage|CultureCode)=')" "$(printf 'CurrentLanguage=en\nCultureCode=en')"
}

test_page_head_helpers_add_links_and_scripts() {
    head=$(curl -s "$SITE/Probe.aspx" | tr -d '\n' | sed 's/.*<head>\(.*\)<\/head>.*/\1/')
    for page in file static; do
        [[ $head == *"<link rel=\"stylesheet\" href=\"$page.css\" type=\"text/css\">"* ]]
        [[ $head == *"<script type=\"text/javascript\" src=\"$page.js\"></script>"* ]]
    done
    [[ $head == *'<script type="text/javascript">var file = 1;</script>'* ]]
    [[ $head == *'<script type="text/javascript">var staticFile = 1;</script>'* ]]
}

test_log_shows_application_and_session_start() {
    grep -q "DEBUG Application Start" "$LOG"
    grep -q "DEBUG Session Start" "$LOG"
}
