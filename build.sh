#!/usr/bin/env bash
# Installs what the build needs, builds the web application, the stand-ins and the tests, and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
apt-get update -qq
DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx-light \
  libmono-system-web-mvc3.0-cil libmono-microsoft-web-infrastructure1.0-cil >/dev/null
(cd src && npm ci --no-audit --no-fund)
dotnet build tests/Scada.WebEngine.Tests
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
log=$(mktemp)
set +e
MONO_IOMAP=all mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
  tests/Scada.WebEngine.Tests/bin/Debug/net48/Scada.WebEngine.Tests.dll | tee "$log"
rc=${PIPESTATUS[0]}
set -e
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" |
  awk '{ printf "%d passed, %d failed, %d skipped\n", $1 - $2 - $3 - $4, $2 + $3, $4 }'
exit "$rc"
