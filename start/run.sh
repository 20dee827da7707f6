#!/usr/bin/env bash
# The program's start command: builds, starts the game server's stand-in on the Local environment's
# ports (8080/9090/8081 on 127.0.0.1), waits until it listens, runs the start (the first scene on the
# engine stand-in's frame loop) and stops the server when the program ends.
# Usage: start/run.sh [DATA_FOLDER]   (the player's saved data; default ~/.local/share/Program)
# The program reads the player's input from the console (screen, click PATH, type PATH = TEXT, ...; see the README).
# The server's console is the named pipe SERVER_CONSOLE (default /tmp/program-server.in): each line written to it is one
# of the stand-in's commands, e.g. `echo 'clock 24' > /tmp/program-server.in` (see stubs/GameServer/Program.cs).
# ARTIFACTS=DIR builds into DIR instead of the projects' bin/obj.
set -euo pipefail
cd "$(dirname "$0")/.."
art=(${ARTIFACTS:+--artifacts-path "$ARTIFACTS"})
dotnet build stubs/GameServer/GameServer.csproj "${art[@]}" -v q -nologo -clp:ErrorsOnly
dotnet build start/Start.csproj "${art[@]}" -v q -nologo -clp:ErrorsOnly
console=${SERVER_CONSOLE:-/tmp/program-server.in}
rm -f "$console" && mkfifo "$console"
# Held open for writing here too, so that the server's read end opens at once and a writer's close is no end of input.
exec 3<>"$console"
setsid dotnet run --no-build "${art[@]}" --project stubs/GameServer -- --web 8080 --socket 9090 --asset 8081 < "$console" &
server=$!
trap 'kill -- -$server 2>/dev/null || true; wait $server 2>/dev/null || true; rm -f "$console"' EXIT
for _ in $(seq 150); do
  curl -sf -o /dev/null http://127.0.0.1:8080/api/v2/tools/ping && break
  kill -0 $server 2>/dev/null || { echo "the game server's stand-in did not start" >&2; exit 1; }
  sleep 0.2
done
dotnet run --no-build "${art[@]}" --project start/Start.csproj -- "$@"
