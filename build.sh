#!/usr/bin/env bash
# Builds the library and runs its tests under Mono: ./build.sh test
# or its example: ./build.sh example
# Installs what is missing first (Debian packages; NuGet packages come with the build), and
# starts MariaDB and the SQL Server stand-in (stubs/SqlServer) for the time of the run.
set -euo pipefail
cd "$(dirname "$0")"

missing=""
for package in mono-complete xvfb xauth gcc mariadb-server mariadb-client; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

# Paths the code joins with "\" resolve as on Windows.
export MONO_IOMAP=all
# Where the SQL Server stand-in listens, and the MariaDB it hands statements to.
export SQLSERVER_PORT="${SQLSERVER_PORT:-1433}" MARIADB_HOST="${MARIADB_HOST:-127.0.0.1}" MARIADB_PORT="${MARIADB_PORT:-3306}"

started_mariadb=""
stand_in=""
stop_services() {
    [ -z "$stand_in" ] || kill "$stand_in" 2>/dev/null || true
    [ -z "$started_mariadb" ] || service mariadb stop >/dev/null || true
}

# MariaDB with database tds and user tds, and the SQL Server stand-in in front of it.
start_services() {
    trap stop_services EXIT
    if ! mysqladmin ping >/dev/null 2>&1; then
        service mariadb start
        started_mariadb=1
    fi
    mariadb -e "CREATE DATABASE IF NOT EXISTS tds; CREATE USER IF NOT EXISTS 'tds'@'%' IDENTIFIED BY 'tds'; GRANT ALL ON tds.* TO 'tds'@'%';"
    dotnet build -v q -nologo stubs/SqlServer/SqlServer.csproj
    dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll &
    stand_in=$!
    for _ in $(seq 100); do
        (echo >"/dev/tcp/127.0.0.1/$SQLSERVER_PORT") 2>/dev/null && return
        sleep 0.2
    done
    echo "the SQL Server stand-in did not start" >&2
    exit 1
}

case "${1:-test}" in
    test)
        start_services
        dotnet build src/dormetro/tds/System/dormetro.tds.System.csproj
        xvfb-run -a dotnet test tests/Tests.csproj
        ;;
    example)
        start_services
        dotnet build -v q -nologo example/Example.csproj
        (cd example/bin/Debug/net48 && mono Example.exe)
        ;;
    *)
        echo "usage: $0 test|example" >&2
        exit 2
        ;;
esac
