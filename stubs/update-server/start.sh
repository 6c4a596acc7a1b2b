#!/bin/bash
# Stand-in for the product's download server: Python's http.server (--cgi) on 127.0.0.1:PORT serving DIR.
# cgi-bin/index.cgi answers the version check (CheckUrl); DIR holds the setups (DownloadUrl).
# Given APP and VERSION, it first compiles the stand-in setup (setup/Setup.cs) into DIR under the
# name the updater asks for: APP + FullInstall + VERSION + .exe.
# Usage: start.sh PORT DIR [APP VERSION]
set -e
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$2/cgi-bin"
cp "$here/cgi-bin/index.cgi" "$2/cgi-bin/"
chmod +x "$2/cgi-bin/index.cgi"
if [ -n "$3" ]; then
    mcs -nologo -out:"$2/${3}FullInstall$4.exe" "$here/setup/Setup.cs"
fi
cd "$2"
exec python3 -m http.server --cgi --bind 127.0.0.1 "$1"
