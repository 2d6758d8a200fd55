#!/bin/bash
# A stand-in for SQL Server: makes a fresh PostgreSQL 15 cluster, loads the schema through the
# stand-in and leaves both running on loopback.
# usage: stubs/SqlServer/up.sh <stateDir> <tdsPort> <pgPort>   (stop with down.sh <stateDir>)
set -euo pipefail
if [ $# -ne 3 ]; then echo "usage: $0 <stateDir> <tdsPort> <pgPort>" >&2; exit 2; fi
tds=$2
pgport=$3
here=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$here/../.." && pwd)
pgbin=/usr/lib/postgresql/15/bin
mkdir -p "$1"
state=$(cd "$1" && pwd)
as_pg() { runuser -u postgres -- "$@"; }

# PostgreSQL, run as the postgres user, with its socket and files in <stateDir>/pg
"$here/down.sh" "$state" 2>/dev/null || true
rm -rf "$state/pg"
mkdir -p "$state/pg"
chmod o+x "$state"
chown postgres: "$state/pg"
touch "$state/postgres.log"
chown postgres: "$state/postgres.log"
as_pg "$pgbin/initdb" -D "$state/pg/data" -A trust -U postgres -E UTF8 --locale=C.UTF-8 > "$state/initdb.log" 2>&1 \
  || { cat "$state/initdb.log" >&2; exit 1; }
as_pg "$pgbin/pg_ctl" -D "$state/pg/data" -l "$state/postgres.log" -w -t 60 \
  -o "-p $pgport -k $state/pg -c listen_addresses=127.0.0.1" start > /dev/null \
  || { cat "$state/postgres.log" >&2; exit 1; }
pgpid=$(head -1 "$state/pg/data/postmaster.pid")
"$pgbin/createdb" -h 127.0.0.1 -p "$pgport" -U postgres seguranca

# The stand-in, built when its sources are newer than its build
if [ ! -f "$here/bin/SqlServer.dll" ] || [ -n "$(find "$here" -path "$here/bin" -prune -o -path "$here/obj" -prune -o \
     -type f \( -name '*.cs' -o -name '*.csproj' -o -name '*.sql' \) -newer "$here/bin/SqlServer.dll" -print)" ]; then
  dotnet build "$here" -c Release -o "$here/bin" -nologo -v q > "$state/build.log" 2>&1 || { cat "$state/build.log" >&2; exit 1; }
fi

# schema.sql first, then every other Seguranca/sql/*.sql in name order
loads=()
sql="$root/Seguranca/sql"
[ -f "$sql/schema.sql" ] && loads+=(--load "$sql/schema.sql")
if [ -d "$sql" ]; then
  while IFS= read -r f; do
    [ "$(basename "$f")" = schema.sql ] || loads+=(--load "$f")
  done < <(find "$sql" -maxdepth 1 -name '*.sql' -type f | LC_ALL=C sort)
fi

nohup dotnet "$here/bin/SqlServer.dll" --port "$tds" \
  --pg "Host=127.0.0.1;Port=$pgport;Username=postgres;Database=seguranca" "${loads[@]}" \
  > "$state/sqlserver.log" 2>&1 &
pid=$!
printf '%s\n%s\n' "$pid" "$pgpid" > "$state/pids"
for _ in $(seq 1 600); do
  if grep -q '^ready' "$state/sqlserver.log"; then exit 0; fi
  if ! kill -0 "$pid" 2>/dev/null; then
    echo "SQL Server stand-in failed to start:" >&2
    cat "$state/sqlserver.log" >&2
    "$here/down.sh" "$state" || true
    exit 1
  fi
  sleep 0.2
done
echo "SQL Server stand-in did not get ready in 120 s:" >&2
cat "$state/sqlserver.log" >&2
exit 1
