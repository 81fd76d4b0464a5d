#!/usr/bin/env bash
# Stand-in for the update server, which cannot be had. It builds what it serves into a folder
# (first argument, else a new temp folder): the launcher jar from stubs/mlauncher, a runtime
# archive, the bootstrapper exe, and update.json with their SHA-256 checksums. Then it serves that
# folder with python3 -m http.server on 127.0.0.1, at the port of the UpdateUrl that src/App.config
# ships (PORT overrides it). No Windows runtime runs here, so the runtime's meta names this
# machine's own java by its absolute path as its executable.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$here/../.." && pwd)
out=${1:-$(mktemp -d)}
port=${PORT:-$(grep -o '127\.0\.0\.1:[0-9]*' "$root/src/App.config" | cut -d: -f2)}
version=$(grep -o '<Version>[^<]*' "$root/src/JavaLauncher.csproj" | cut -d'>' -f2)
exe=$root/src/bin/Debug/net48/JavaLauncher.exe
java=$(readlink -f "$(command -v java)")
mkdir -p "$out/classes" "$out/runtime"

javac -d "$out/classes" "$here/../mlauncher/MLauncher.java"
jar cfe "$out/mlauncher.jar" MLauncher -C "$out/classes" .
[ -f "$exe" ] || dotnet build "$root/src" -nologo -v q
cp "$exe" "$out/JavaLauncher.exe"
echo "Stand-in runtime: its meta.json names $java as the executable." > "$out/runtime/README.txt"
(cd "$out/runtime" && python3 -m zipfile -c "$out/jre.zip" README.txt)

sha() { sha256sum "$out/$1" | cut -d' ' -f1; }
url="http://127.0.0.1:$port"
runtime() {
  cat <<JSON
{"metaVersion":1,"name":"$1","version":"stub-1","displayVersion":"stand-in","vendor":"stand-in",
 "platform":"$1","executable":"$java","url":["$url/jre.zip"],"checksum":"$(sha jre.zip)"}
JSON
}
cat > "$out/update.json" <<JSON
{
 "bootstrap_win": {"version":"$version","checksum":"$(sha JavaLauncher.exe)","url":["$url/JavaLauncher.exe"]},
 "launcher": {"version":"0.0.1-stub","checksum":"$(sha mlauncher.jar)","url":["$url/mlauncher.jar"]},
 "java": [$(runtime win64), $(runtime win86)]
}
JSON
echo "Serving $out at $url/update.json" >&2
cd "$out"
exec python3 -m http.server "$port" --bind 127.0.0.1
