#!/bin/bash
# Builds and runs ConsumidorIASWS against the SQL Server stand-in on port 1433, databases in data/.
cd "$(dirname "$0")"
. stubs/SqlServer/inicia.sh 1433 data
dotnet build -c Release -v q -nologo src && gcc -shared -fPIC -o src/bin/Release/net48/libUser32.so stubs/User32/User32.c || { kill $SQLSERVER_PID; exit 1; }
cd src/bin/Release/net48
if [ -z "$DISPLAY" ]; then xvfb-run -a mono ConsumidorIASWS.exe; else mono ConsumidorIASWS.exe; fi
kill $SQLSERVER_PID
