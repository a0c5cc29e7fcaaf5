#!/usr/bin/env bash
# Makes the workstation-monitoring service's certificates as PFX files without password in DIR
# (default: certificates/): server.pfx (CN=localhost, SAN DNS:localhost and IP:127.0.0.1, serverAuth;
# HTTPS and the Akka SSL transport) and token-signing.pfx (RSA; signs and checks the JWTs).
# Point the programs at them with IXDALIN_SERVER_CERTIFICATE and IXDALIN_TOKEN_SIGNING_CERTIFICATE.
set -euo pipefail
dir=${1:-certificates}
mkdir -p "$dir"
work=$(mktemp -d); trap 'rm -rf "$work"' EXIT

openssl req -x509 -newkey rsa:2048 -nodes -days 825 -subj "/CN=localhost" \
  -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -addext "extendedKeyUsage=serverAuth" \
  -addext "keyUsage=digitalSignature,keyEncipherment" \
  -keyout "$work/server.key" -out "$work/server.crt" 2>/dev/null
openssl pkcs12 -export -inkey "$work/server.key" -in "$work/server.crt" -passout pass: -out "$dir/server.pfx"

openssl req -x509 -newkey rsa:2048 -nodes -days 825 -subj "/CN=Ixdalin VMS token signing" \
  -addext "keyUsage=digitalSignature" -keyout "$work/token.key" -out "$work/token.crt" 2>/dev/null
openssl pkcs12 -export -inkey "$work/token.key" -in "$work/token.crt" -passout pass: -out "$dir/token-signing.pfx"

echo "Made $dir/server.pfx and $dir/token-signing.pfx"
