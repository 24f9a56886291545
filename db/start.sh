#!/usr/bin/env bash
# Starts the project's own MariaDB on 127.0.0.1:3307, with its data in db/data, and loads
# db/garlebexamdb.sql afresh. Installs Debian's mariadb-server first where mariadbd is missing.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
data="$here/data"
sock="$data/mariadb.sock"
export PATH="$PATH:/usr/sbin:/usr/bin"

if ! command -v mariadbd >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi

if ! mariadb-admin --no-defaults -S "$sock" -u root ping >/dev/null 2>&1; then
    if [ ! -d "$data/mysql" ]; then
        mkdir -p "$data"
        mariadb-install-db --no-defaults --user=root --datadir="$data" --lower-case-table-names=1 \
            --auth-root-authentication-method=normal >"$data/install.log" 2>&1
    fi
    setsid mariadbd --no-defaults --user=root --datadir="$data" --socket="$sock" --pid-file="$data/mariadb.pid" \
        --port=3307 --bind-address=127.0.0.1 --lower-case-table-names=1 --log-error="$data/error.log" \
        </dev/null >/dev/null 2>&1 &
    for _ in $(seq 1 60); do
        mariadb-admin --no-defaults -S "$sock" -u root ping >/dev/null 2>&1 && break
        sleep 1
    done
fi

mariadb --no-defaults -S "$sock" -u root <<'SQL'
CREATE USER IF NOT EXISTS 'garlebex'@'127.0.0.1' IDENTIFIED BY 'garlebex';
GRANT ALL PRIVILEGES ON garlebexamdb.* TO 'garlebex'@'127.0.0.1';
SQL
mariadb --no-defaults -S "$sock" -u root <"$here/garlebexamdb.sql"
echo "MariaDB is up on 127.0.0.1:3307 with garlebexamdb loaded"
