#!/usr/bin/env bash
# Restores and builds the whole solution, then runs the tests under Mono with the xunit console runner.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Communicator.sln -nologo -v q
packages="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
status=0
# The README's example of the client library (IxtaVia.Client) compiles as written.
lib=IxtaVia.Client/bin/Debug/net48
sed -n '/^```csharp/,/^```$/p' README.md | sed '1d;$d' > tests/bin/readme-example.cs
mcs -target:library -nowarn:28 -out:tests/bin/readme-example.dll -r:$lib/IxtaVia.Client.dll \
  -r:$lib/Communicator.Services.DTO.dll -r:System.Net.Http.dll tests/bin/readme-example.cs || status=$?
mono "$runner" tests/bin/Debug/net48/Communicator.Tests.dll -noshadow -xml tests/bin/results.xml || status=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("tests/bin/results.xml").getroot().find("assembly")
print(f"{a.get('passed') or 0} passed, {a.get('failed') or 0} failed, {a.get('skipped') or 0} skipped")
PY
exit $status
