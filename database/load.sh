#!/usr/bin/env bash
# Creates the configuration database and its user, then loads schema.sql, procedures.sql and data.sql,
# and the function dbo.fNet_GetCurrentVersion() over it.
# Idempotent: the database is dropped and made again, the user is created if missing and its password reset.
#   DB_HOST / DB_PORT        server address (default 127.0.0.1:3306)
#   DB_ADMIN_USER / DB_ADMIN_PASSWORD   an account that may create databases and users; without
#                            DB_ADMIN_PASSWORD the local root account is used through the server's socket.
# The database name, user and password are the ones conf/appsettings.json gives ConfConnectionString.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
conf="$here/../conf/appsettings.json"

DB_HOST="${DB_HOST:-127.0.0.1}"
DB_PORT="${DB_PORT:-3306}"

# One value of the ConfConnectionString in conf/appsettings.json ("Database", "User ID", "Password").
cs_value() {
  grep -o '"ConfConnectionString"[[:space:]]*:[[:space:]]*"[^"]*"' "$conf" | head -1 \
    | sed -e 's/^.*:[[:space:]]*"//' -e 's/"$//' | tr ';' '\n' \
    | awk -F= -v k="$1" 'tolower($1)==tolower(k) { sub(/^[^=]*=/, ""); print; exit }'
}
DB_NAME="$(cs_value Database)"
DB_USER="$(cs_value 'User ID')"
DB_PASSWORD="$(cs_value Password)"
if [ -z "$DB_NAME" ] || [ -z "$DB_USER" ]; then
  echo "load.sh: no Database / User ID in the ConfConnectionString of $conf" >&2
  exit 1
fi

client="$(command -v mariadb || command -v mysql)"
if [ -n "${DB_ADMIN_PASSWORD:-}" ]; then
  admin=("$client" --protocol=tcp -h "$DB_HOST" -P "$DB_PORT" -u "${DB_ADMIN_USER:-root}" "-p$DB_ADMIN_PASSWORD")
elif [ "$(id -u)" = "0" ]; then
  admin=("$client" -u root)
else
  admin=(sudo "$client" -u root)
fi

sql_str() { printf "'%s'" "$(printf '%s' "$1" | sed "s/'/''/g")"; }

"${admin[@]}" <<SQL
DROP DATABASE IF EXISTS \`$DB_NAME\`;
CREATE DATABASE \`$DB_NAME\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY $(sql_str "$DB_PASSWORD");
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY $(sql_str "$DB_PASSWORD");
CREATE USER IF NOT EXISTS '$DB_USER'@'::1' IDENTIFIED BY $(sql_str "$DB_PASSWORD");
ALTER USER '$DB_USER'@'localhost' IDENTIFIED BY $(sql_str "$DB_PASSWORD");
ALTER USER '$DB_USER'@'127.0.0.1' IDENTIFIED BY $(sql_str "$DB_PASSWORD");
ALTER USER '$DB_USER'@'::1' IDENTIFIED BY $(sql_str "$DB_PASSWORD");
GRANT ALL PRIVILEGES ON \`$DB_NAME\`.* TO '$DB_USER'@'localhost';
GRANT ALL PRIVILEGES ON \`$DB_NAME\`.* TO '$DB_USER'@'127.0.0.1';
GRANT ALL PRIVILEGES ON \`$DB_NAME\`.* TO '$DB_USER'@'::1';
FLUSH PRIVILEGES;
SQL

for f in schema.sql procedures.sql data.sql; do
  "${admin[@]}" "$DB_NAME" < "$here/$f"
done
# The code reads the version as SQL Server's dbo.fNet_GetCurrentVersion(): the schema dbo holds that
# function over this database's Versions (the last installed one), as the given statement names it;
# it reads the database loaded last on this server.
"${admin[@]}" <<SQL
CREATE DATABASE IF NOT EXISTS \`dbo\`;
CREATE OR REPLACE FUNCTION \`dbo\`.\`fNet_GetCurrentVersion\`() RETURNS VARCHAR(128) READS SQL DATA
  RETURN (SELECT v.\`VersionNumber\` FROM \`$DB_NAME\`.\`Versions\` v WHERE v.\`VersionStatus\` = 1 ORDER BY v.\`RecordDate\` DESC LIMIT 1);
GRANT EXECUTE ON \`dbo\`.* TO '$DB_USER'@'localhost';
GRANT EXECUTE ON \`dbo\`.* TO '$DB_USER'@'127.0.0.1';
GRANT EXECUTE ON \`dbo\`.* TO '$DB_USER'@'::1';
SQL
echo "load.sh: database $DB_NAME loaded on $DB_HOST:$DB_PORT"
