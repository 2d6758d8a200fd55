#!/bin/bash
# A stand-in for SQL Server: stops what up.sh started.   usage: stubs/SqlServer/down.sh <stateDir>
if [ $# -ne 1 ]; then echo "usage: $0 <stateDir>" >&2; exit 2; fi
state=$1
if [ -f "$state/pids" ]; then
  pid=$(head -1 "$state/pids")
  kill "$pid" 2>/dev/null
fi
if [ -f "$state/pg/data/postmaster.pid" ]; then
  runuser -u postgres -- /usr/lib/postgresql/15/bin/pg_ctl -D "$state/pg/data" -m fast -w stop > /dev/null 2>&1 \
    || kill "$(head -1 "$state/pg/data/postmaster.pid")" 2>/dev/null
fi
rm -f "$state/pids"
exit 0
