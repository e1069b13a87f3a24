#!/usr/bin/env bash
# The project's two commands: `./run.sh test` builds and runs the tests, `./run.sh start` starts the host.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_THREADS_PER_CPU=16
case "${1:-}" in
  test) dotnet test tests/Talberex.Int.Tests ;;
  start) dotnet build src/Talberex.Int.csproj && exec mono --debug src/bin/Debug/net48/Talberex.Int.exe ;;
  *) echo "usage: ./run.sh test|start" >&2; exit 2 ;;
esac
