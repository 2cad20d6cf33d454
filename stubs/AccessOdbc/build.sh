#!/bin/sh
# Builds the stand-in for the Microsoft Access ODBC driver:
#   <outdir>/libaccessodbc.so  (accessodbc.c linked against Debian's SQLite ODBC driver)
#   <outdir>/odbcinst.ini      (registers it as "Microsoft Access Driver (*.mdb)")
# Programs find the driver with:  ODBCSYSINI=<outdir>   (absolute path)
# Needs: gcc, unixodbc-dev, libsqliteodbc.
set -e
if [ $# -ne 1 ]; then
    echo "usage: $0 <outdir>" >&2
    exit 2
fi
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$1"
out=$(cd "$1" && pwd)
odbcdir=/usr/lib/$(gcc -print-multiarch)/odbc
if [ ! -f "$odbcdir/libsqlite3odbc.so" ]; then
    echo "$odbcdir/libsqlite3odbc.so not found (apt-get install libsqliteodbc)" >&2
    exit 1
fi
# --no-as-needed: keep the link to the SQLite driver, whose functions this library
# does not call by name but forwards to.
gcc -shared -fPIC -O2 -Wall -o "$out/libaccessodbc.so" "$here/accessodbc.c" \
    -Wl,--no-as-needed "$odbcdir/libsqlite3odbc.so" -Wl,-rpath,"$odbcdir" -ldl
cat > "$out/odbcinst.ini" <<INI
[Microsoft Access Driver (*.mdb)]
Description=Access stand-in: SQLite ODBC driver with Access SQL rewrites
Driver=$out/libaccessodbc.so
UsageCount=1
INI
echo "built $out/libaccessodbc.so and $out/odbcinst.ini (use ODBCSYSINI=$out)"
