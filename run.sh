#!/bin/sh
# Builds OledSafe and starts it under Mono with the stand-ins in stubs/ (the Windows API and the
# licence service), passing on Windows' arguments: ./run.sh /s, ./run.sh /p ID, ./run.sh /c.
# ./run.sh test builds and runs the tests instead.
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q -o build
gcc -shared -fPIC -o build/libuser32.dll.so stubs/user32/user32.c -lX11
python3 stubs/licence/server.py 8787 &
server=$!
trap 'kill $server' EXIT
export OLEDSAFE_LICENSE_API=http://127.0.0.1:8787/v1/licenses/
sleep 1
if [ "$1" = test ]; then
    LD_LIBRARY_PATH="$PWD/build" xvfb-run -a dotnet test tests/OledSafe.Tests
else
    mono build/OledSafe.exe "$@"
fi
