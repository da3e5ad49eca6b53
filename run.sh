#!/usr/bin/env bash
# FentaTec's commands (see the README):
#   bash run.sh test        install what is missing, build, run the tests
#   bash run.sh start       start FentaTec on the stand-in device
#   bash run.sh evdabex U   run the updater on the stand-in device
set -e
cd "$(dirname "$0")"
here=$(pwd)
build="$here/FentaTec/bin/Debug/net48"
port=$(sed -n 's#.*<SERVER>http://127.0.0.1:\([0-9]*\)</SERVER>.*#\1#p' FentaTec/data/DATA.xml)
export MONO_IOMAP=all
export PATH="$here/stubs/bin:$PATH"

install_missing() {
    if ! command -v mono >/dev/null || ! command -v resgen >/dev/null || ! command -v Xvfb >/dev/null; then
        apt-get update
        DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb
    fi
}

build() {
    dotnet build -nologo -v q "$@"
}

# The stand-in device: the program in /Program Files/FentaTec, system fonts and the CAB installer in /Windows.
lay_out_device() {
    mkdir -p "/Program Files/FentaTec" /Windows
    cp -ru "$build/." "/Program Files/FentaTec/"
    cp stubs/bin/wceload.exe /Windows/wceload.exe
    for font in $(sed -n 's#.*<FILE id="[^"]*">\(.*\)</FILE>.*#\1#p' FentaTec/data/DATA.xml); do
        [ -f "/Windows/$font" ] || echo "stand-in system font $font" > "/Windows/$font"
    done
}

start_font_server() {
    if ! (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
        (cd stubs/fontserver && exec python3 -m http.server --bind 127.0.0.1 "$port" >/dev/null 2>&1 &)
        sleep 1
    fi
}

# Mono hands a program that another one starts (\Windows\EvdaBex.exe U, then FentaTec.exe) a backslash path that
# it can't probe beside, so the program's folder goes on MONO_PATH for its Stubs.dll. It also takes that path as
# relative to the working folder, so the programs run from the device's root, where \Program Files\FentaTec is
# /Program Files/FentaTec with DATA.xml, FONTS and PREVIEWS.
start_device() {
    build FentaTec/FentaTec.csproj
    lay_out_device
    start_font_server
    start_display
    export MONO_PATH="/Program Files/FentaTec"
    cd /
}

start_display() {
    if [ -z "$DISPLAY" ]; then
        export DISPLAY=:97
        pgrep -f "Xvfb $DISPLAY" >/dev/null || (Xvfb "$DISPLAY" -screen 0 800x600x24 >/dev/null 2>&1 &)
        sleep 1
    fi
}

case "$1" in
    test)
        install_missing
        build tests/FentaTec.Tests.csproj
        lay_out_device
        start_display
        runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/*/tools/net48/xunit.console.exe | tail -n 1)
        # The tests keep their registry in a home of their own.
        HOME=$(mktemp -d) mono "$runner" tests/bin/Debug/net48/FentaTec.Tests.exe -noshadow | tee /tmp/fentatec-tests.log
        status=${PIPESTATUS[0]}
        sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/fentatec-tests.log |
            tail -n 1 | { read -r total errors failed skipped && echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"; } || true
        exit "$status"
        ;;
    start)
        install_missing
        start_device
        exec mono "/Program Files/FentaTec/FentaTec.exe"
        ;;
    evdabex)
        install_missing
        start_device
        updater=/Windows/EvdaBex.exe
        [ -f "$updater" ] || updater="/Program Files/FentaTec/EvdaBex.exe"
        shift
        exec mono "$updater" "$@"
        ;;
    *)
        sed -n '2,5p' "$0"
        exit 2
        ;;
esac
