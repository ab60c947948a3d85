#!/usr/bin/env bash
# Builds the library and runs its tests under Mono: ./build.sh test
# Installs what is missing first (Debian packages; NuGet packages come with the build).
set -euo pipefail
cd "$(dirname "$0")"

missing=""
for package in mono-complete xvfb xauth gcc; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

# Paths the code joins with "\" resolve as on Windows.
export MONO_IOMAP=all

case "${1:-test}" in
    test)
        dotnet build src/dormetro/tds/System/dormetro.tds.System.csproj
        xvfb-run -a dotnet test tests/Tests.csproj
        ;;
    *)
        echo "usage: $0 test" >&2
        exit 2
        ;;
esac
