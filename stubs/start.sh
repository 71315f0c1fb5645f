#!/usr/bin/env bash
# Starts what the program needs on this machine: PostgreSQL (Debian's package, installed where
# missing) and the stand-ins for the outside servers: s3rver (S3, over TLS) and the SMTP stand-in
# (report mails, STARTTLS), both with a certificate made for this run, and the StandIns web app
# (sign-in providers, Thawani, fal.ai, CalviNopress). Run state (logs, pids, certificate, data) goes to .run/.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run="$root/.run"
mkdir -p "$run"

sudo_if_needed() { if [ "$(id -u)" = 0 ]; then "$@"; else sudo "$@"; fi; }

if ! command -v pg_ctlcluster >/dev/null; then
  sudo_if_needed apt-get update -q
  sudo_if_needed env DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql
fi
if ! pg_lsclusters -h | grep -q online; then
  sudo_if_needed service postgresql start
fi
until pg_isready -q -h localhost; do sleep 1; done
sudo_if_needed su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres'\""

if ! command -v npm >/dev/null; then
  sudo_if_needed env DEBIAN_FRONTEND=noninteractive apt-get install -y -q nodejs npm
fi
if [ ! -d "$root/stubs/node_modules" ]; then
  (cd "$root/stubs" && npm install --no-audit --no-fund --silent)
fi

if [ ! -f "$run/tls.crt" ]; then # for the SMTP and S3 stand-ins; <bucket>.localhost for virtual-hosted URLs
  openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost,DNS:zennedex.localhost,IP:127.0.0.1" -keyout "$run/tls.key" -out "$run/tls.crt" 2>/dev/null
  cat /etc/ssl/certs/ca-certificates.crt "$run/tls.crt" > "$run/ca-bundle.pem"
fi

start() { # name port command...
  local name=$1 port=$2; shift 2
  if ! (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
    nohup "$@" >"$run/$name.log" 2>&1 &
    echo $! >"$run/$name.pid"
  fi
}
start s3rver 4568 node "$root/stubs/s3rver.js" "$run/s3" 4568 zennedex "$run/tls.key" "$run/tls.crt"
start smtp 2525 node "$root/stubs/smtp-server.js" 2525 "$run/mail" "$run/tls.key" "$run/tls.crt" \
  reports@mailer.example stand-in-password
dotnet build "$root/stubs/StandIns" -v q -nologo >/dev/null
start standins 5099 dotnet "$root/stubs/StandIns/bin/Debug/net10.0/StandIns.dll" --urls http://127.0.0.1:5099

for port in 4568 2525 5099; do
  for _ in $(seq 60); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 1; done
done
echo "PostgreSQL, s3rver (4568), SMTP stand-in (2525) and StandIns (5099) are up; run state in $run"
