#!/usr/bin/env bash
# Builds the add-in and runs its tests under a virtual display; ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all MONO_ENV_OPTIONS=--debug
# A scratch HOME gives the tests a registry (Mono keeps it under $HOME/.mono) of their own.
export NUGET_PACKAGES="${NUGET_PACKAGES:-$HOME/.nuget/packages}" DOTNET_CLI_HOME="${DOTNET_CLI_HOME:-$HOME}"
export HOME="$(mktemp -d)"
out=$(mktemp -d)
xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" \
  dotnet test tests/VelneDex.Tests.csproj --logger "trx;LogFileName=results.trx" --results-directory "$out" 2>&1 | tail -40
rc=${PIPESTATUS[0]}
passed=$(grep -o 'passed="[0-9]*"' "$out/results.trx" 2>/dev/null | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$out/results.trx" 2>/dev/null | head -1 | tr -dc 0-9)
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$rc" -eq 0 ] && [ "${passed:-0}" -gt 0 ]
