# Sourced by test.sh and start.sh: installs the Debian packages that are missing, builds the SQL Server
# stand-in and starts it on 127.0.0.1, port $1, data folder $2; its pid is left in SQLSERVER_PID.
PACOTES="mono-devel libmono-system-windows-forms4.0-cil libmono-system-data4.0-cil xvfb gcc sqlite3"
dpkg -s $PACOTES > /dev/null 2>&1 || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $PACOTES > /dev/null; } || exit 1
dotnet build -c Release -v q -nologo stubs/SqlServer || exit 1
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll "$1" "$2" sql &
SQLSERVER_PID=$!
for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/$1) 2> /dev/null && break; sleep 0.2; done
