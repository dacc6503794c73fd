#!/usr/bin/env bash
# Starts the game headless: builds it, starts the backend stand-in beside it, then the game, which reads its
# commands from standard input (or --script FILE). Settings: GAME_DATA (the save folder), BACKEND_PORT.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Game.slnx -c Release -nologo -v quiet >&2
port=${BACKEND_PORT:-8787}
if [ -f stubs/Backend/bin/Release/net48/BackendStandIn.exe ]; then
  mono stubs/Backend/bin/Release/net48/BackendStandIn.exe "$port" > "${BACKEND_LOG:-/tmp/backend-stand-in.log}" 2>&1 &
  backend=$!
  trap 'kill $backend 2>/dev/null' EXIT
  sleep 1
fi
mono stubs/Host/bin/Release/net48/Host.exe --data "${GAME_DATA:-$HOME/.local/share/game-data}" \
  --backend "http://127.0.0.1:$port/rest.php" "$@"
