#!/usr/bin/env bash
# Starts the stand-in backup server on data/server and the example host on data (see README).
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build -nologo -v q ../../stubs/FtpServer/FtpServer.csproj
dotnet build -nologo -v q DeleteHost.csproj
data="${1:-$PWD/data}"
mkdir -p "$data/server"
mono ../../stubs/FtpServer/bin/Debug/net48/FtpServer.exe "$data/server" 2121 demo demo backup &
server=$!
trap 'kill $server' EXIT
mono bin/Debug/net48/DeleteHost.exe "$data"
