#!/usr/bin/env bash
# The start: builds, starts the stand-in servers on 127.0.0.1:$PORT (default 5080) unless they are already
# running there (they keep running, with their state, for later starts), then launches the app on the stand-in
# device pointed at them. The device keeps the app's personal folder under $DEVICE_DATA; the user's steps are
# read from standard input.
set -e
cd "$(dirname "$0")"
port=${PORT:-5080}
built=$(dotnet build MineFriends.sln -nologo -v q) || { echo "$built" >&2; exit 1; }
if ! (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; then
    nohup dotnet stubs/Servers/bin/Debug/net10.0/Servers.dll $port >/dev/null 2>&1 &
    until (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.2; done
fi
export MINEFRIENDS_API=http://127.0.0.1:$port MOJANG_AUTHSERVER=http://127.0.0.1:$port MOJANG_API=http://127.0.0.1:$port MOJANG_SESSIONSERVER=http://127.0.0.1:$port
exec dotnet example/bin/Debug/net10.0/example.dll
