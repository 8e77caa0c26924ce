#!/usr/bin/env bash
# Starts the app on the phone stand-in against the catalog stand-in: the catalog listens on
# 127.0.0.1:$PORT (5080 unless PORT is set) with its output in catalog.log, the phone reaches it
# through http_proxy and https_proxy, and the catalog stops when the phone quits.
set -euo pipefail
cd "$(dirname "$0")"
PORT=${PORT:-5080}
dotnet build stubs/CatalogApi -v q -nologo -clp:ErrorsOnly >/dev/null
dotnet build stubs/Phone -v q -nologo -clp:ErrorsOnly >/dev/null
dotnet stubs/CatalogApi/bin/Debug/net10.0/CatalogApi.dll --Port "$PORT" > catalog.log 2>&1 &
CATALOG=$!
trap 'kill $CATALOG' EXIT
until (echo > "/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; do sleep 0.2; done
http_proxy="http://127.0.0.1:$PORT" https_proxy="http://127.0.0.1:$PORT" dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll
