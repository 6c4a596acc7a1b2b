#!/usr/bin/env python3
# Stand-in for the product's download server's version check (CheckUrl): answers ?name=APP with
# "<version> <date>" of the newest setup APP + FullInstall + <version> + .exe in the served folder,
# the version from the file name and the date from the file's mtime; nothing when there is none.
import datetime, os, re, urllib.parse

name = urllib.parse.parse_qs(os.environ.get('QUERY_STRING', '')).get('name', [''])[0]
setup = re.compile(re.escape(name) + r'FullInstall(\d+\.\d+\.\d+\.\d+)\.exe$')
found = [(tuple(map(int, m.group(1).split('.'))), m.group(1), os.path.getmtime(m.group(0)))
         for m in map(setup.match, os.listdir('.')) if m]
print('Content-Type: text/plain\n')
if found:
    _, version, mtime = max(found)
    print(version, datetime.date.fromtimestamp(mtime).isoformat())
