#!/usr/bin/env bash
# Installs what is missing (MariaDB, Mono), starts MariaDB with lower_case_table_names = 1,
# and creates a freshly seeded music store database, plus the test databases, for the user
# lightone (password lightone). Run from anywhere, as root: bash db/setup.sh
set -euo pipefail
cd "$(dirname "$0")/.."

need=()
command -v mariadbd >/dev/null || need+=(mariadb-server)
command -v mono >/dev/null || need+=(mono-complete)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

# DBEngine.Delete upper-cases its statement (DELETE FROM ALBUM ...): table names must not be case sensitive.
conf=/etc/mysql/mariadb.conf.d/99-lightone.cnf
if [ ! -f "$conf" ]; then
    printf '[mysqld]\nlower_case_table_names = 1\n' > "$conf"
    service mariadb stop >/dev/null 2>&1 || true
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start >/dev/null
fi

mariadb <<'SQL'
CREATE USER IF NOT EXISTS 'lightone'@'localhost' IDENTIFIED BY 'lightone';
DROP DATABASE IF EXISTS musicstore;
DROP DATABASE IF EXISTS lightone_test;
DROP DATABASE IF EXISTS lightone_test2;
CREATE DATABASE musicstore CHARACTER SET utf8mb4;
CREATE DATABASE lightone_test CHARACTER SET utf8mb4;
CREATE DATABASE lightone_test2 CHARACTER SET utf8mb4;
GRANT ALL ON musicstore.* TO 'lightone'@'localhost';
GRANT ALL ON lightone_test.* TO 'lightone'@'localhost';
GRANT ALL ON lightone_test2.* TO 'lightone'@'localhost';
SQL
mariadb musicstore < ConsoleTool/db/musicstore.sql
mariadb lightone_test < ConsoleTool/db/musicstore.sql
for schema in tests/*/schema.sql; do
    [ -f "$schema" ] || continue
    mariadb lightone_test < "$schema"
    mariadb lightone_test2 < "$schema"
done
echo "MariaDB ready: databases musicstore, lightone_test, lightone_test2 (user lightone)."
