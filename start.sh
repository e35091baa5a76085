#!/usr/bin/env bash
# Builds and starts the host example: Excel's stand-in with the add-in loaded, reading typed
# user actions on standard input (type "help"). Without a display it runs under a virtual one.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all MONO_ENV_OPTIONS=--debug
export NUGET_PACKAGES="${NUGET_PACKAGES:-$HOME/.nuget/packages}" DOTNET_CLI_HOME="${DOTNET_CLI_HOME:-$HOME}"
dotnet build stubs/ExcelHost/ExcelHost.csproj -v q -nologo >&2
# A HOME of its own keeps the registry (under $HOME/.mono) that the host writes apart.
export HOME="${VELNEDEX_HOME:-$(mktemp -d)}"
exe=stubs/ExcelHost/bin/Debug/net48/VelneDex.ExcelHost.exe
if [ -n "${DISPLAY:-}" ]; then
  exec mono "$exe"
else
  exec xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" mono "$exe"
fi
