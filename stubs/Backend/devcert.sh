#!/usr/bin/env bash
# Makes this machine trust the ASP.NET Core HTTPS development certificate that the backend stand-in uses (run as root).
set -euo pipefail
crt=/usr/local/share/ca-certificates/aspnetcore-https-dev.crt
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
dotnet dev-certs https >/dev/null
dotnet dev-certs https --export-path "$tmp/dev.crt" --format PEM >/dev/null
if cmp -s "$tmp/dev.crt" "$crt" && grep -qF "$(sed -n 2p "$crt")" /etc/ssl/certs/ca-certificates.crt; then
  echo "dev certificate already trusted"
  exit 0
fi
install -m 644 "$tmp/dev.crt" "$crt"
update-ca-certificates >/dev/null
echo "dev certificate trusted: $crt"
