#!/usr/bin/env bash
# Installs MariaDB if it is missing, starts it on 127.0.0.1, waits until it answers and loads the
# configuration database (load.sh). .ci/run calls this before the tests.
#   DB_HOST / DB_PORT   where the server listens (default 127.0.0.1:3306)
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
DB_HOST="${DB_HOST:-127.0.0.1}"
DB_PORT="${DB_PORT:-3306}"
export DB_HOST DB_PORT

sudo_() { if [ "$(id -u)" = "0" ]; then "$@"; else sudo "$@"; fi; }

if ! command -v mariadbd >/dev/null 2>&1 && ! command -v mysqld >/dev/null 2>&1; then
  sudo_ env DEBIAN_FRONTEND=noninteractive apt-get update -qq
  sudo_ env DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi

# Server settings: listen on DB_HOST:DB_PORT only, and compare table names without regard to case
# (the code writes AspNetUsers, aspnetUsers and AspnetUsers for one table, as SQL Server allows).
cnf_dir=/etc/mysql/mariadb.conf.d
[ -d "$cnf_dir" ] || cnf_dir=/etc/mysql/conf.d
sudo_ tee "$cnf_dir/60-obrivia.cnf" >/dev/null <<CNF
[mysqld]
bind-address = $DB_HOST
port = $DB_PORT
lower_case_table_names = 1
CNF

client="$(command -v mariadb || command -v mysql)"
admin_ping() { sudo_ "$(command -v mariadb-admin || command -v mysqladmin)" -u root --connect-timeout=2 ping >/dev/null 2>&1; }

running_lctn() { sudo_ "$client" -u root -N -e "SELECT @@lower_case_table_names, @@port" 2>/dev/null | tr '\t' ' '; }

if admin_ping; then
  # Already running: restart it when it runs without these settings.
  if [ "$(running_lctn)" != "1 $DB_PORT" ]; then
    sudo_ service mariadb restart >/dev/null 2>&1 || sudo_ service mysql restart >/dev/null 2>&1 || true
  fi
else
  sudo_ service mariadb start >/dev/null 2>&1 || sudo_ service mysql start >/dev/null 2>&1 || {
    sudo_ mkdir -p /run/mysqld && sudo_ chown mysql:mysql /run/mysqld
    (sudo_ "$(command -v mysqld_safe)" >/dev/null 2>&1 &)
  }
fi

for _ in $(seq 1 60); do
  admin_ping && break
  sleep 1
done
admin_ping || { echo "start.sh: MariaDB does not answer" >&2; exit 1; }
[ "$(running_lctn)" = "1 $DB_PORT" ] || { echo "start.sh: MariaDB runs without lower_case_table_names=1 on port $DB_PORT" >&2; exit 1; }

"$here/load.sh"
