#!/usr/bin/env bash
# Starts the service here: MariaDB (if it isn't running) with the database, its user and
# db/OTP.sql, the alert gateway's stand-in and the stand-in for IIS, in the background. Their
# logs and the gateway's outbox go to $RUN (/tmp/otp_trigger), and what it started to $RUN/pids.
set -e
cd "$(dirname "$0")/.."
RUN=${RUN:-/tmp/otp_trigger}
mkdir -p "$RUN"
: >"$RUN/pids"
if ! pgrep -x mariadbd >/dev/null; then
  mkdir -p /run/mysqld && chown mysql /run/mysqld
  mariadbd --user=mysql >"$RUN/mariadb.log" 2>&1 &
  echo $! >>"$RUN/pids"
  until mysqladmin ping --silent >/dev/null 2>&1; do sleep 1; done
fi
mysql -e "CREATE DATABASE IF NOT EXISTS otp; CREATE USER IF NOT EXISTS otp@localhost IDENTIFIED BY 'otp';
  GRANT ALL ON otp.* TO otp@localhost;"
mysql otp <db/OTP.sql
python3 stubs/alert_gateway.py "$RUN/outbox.jsonl" 8081 >"$RUN/gateway.log" 2>&1 &
echo $! >>"$RUN/pids"
mono src/bin/IisHost.exe >"$RUN/host.log" 2>&1 &
echo $! >>"$RUN/pids"
for i in $(seq 60); do
  grep -q listens "$RUN/host.log" && cat "$RUN/host.log" && exit 0
  kill -0 $! 2>/dev/null || break
  sleep 1
done
cat "$RUN/host.log" >&2
exit 1
