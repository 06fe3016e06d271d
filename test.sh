#!/bin/bash
# Builds everything and runs the tests against the SQL Server stand-in, on a port and data folder of their own.
cd "$(dirname "$0")"
DADOS=$(mktemp -d)
. stubs/SqlServer/inicia.sh 14330 "$DADOS"
SERVIDOR_SQL="127.0.0.1,14330" dotnet test tests
STATUS=$?
kill $SQLSERVER_PID
rm -rf "$DADOS"
exit $STATUS
