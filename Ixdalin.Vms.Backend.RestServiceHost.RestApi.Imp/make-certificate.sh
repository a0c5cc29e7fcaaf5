#!/usr/bin/env bash
# Makes the REST configuration API service's server certificate (self-signed, for localhost):
#  - <dir>/server.pfx, the PFX that IXDALIN_SERVER_CERTIFICATE names (PBE-SHA1-3DES, which Mono imports);
#  - <HASH>.cer and <HASH>.pvk in the certificate store of the HTTP.sys stand-in
#    ($HTTPAPI_CERT_STORE, default ~/.config/.mono/httpapi/certs), from where a binding copies them
#    to Mono's HttpListener.
# Usage: make-certificate.sh [dir]   (dir defaults to ~/.config/ixdalin); prints the export line.
set -euo pipefail
dir=${1:-$HOME/.config/ixdalin}
store=${HTTPAPI_CERT_STORE:-$HOME/.config/.mono/httpapi/certs}
mkdir -p "$dir" "$store"
# Mono's TLS server fails its handshakes with a key whose private values are shorter than their full length
# (a leading zero byte, about one key in twenty), so such a key is made anew.
full_length_key() {
  openssl rsa -in "$1" -noout -text 2>/dev/null | awk '
    function check() { sub(/^(00)+/, "", hex); if (name in size && length(hex) / 2 < size[name]) short = 1 }
    BEGIN { size["privateExponent:"] = 256; split("prime1: prime2: exponent1: exponent2: coefficient:", half, " "); for (i in half) size[half[i]] = 128 }
    /^[a-zA-Z]/ { check(); name = $1; hex = ""; next }
    /^ +[0-9a-f:]+$/ { gsub(/[ :]/, ""); hex = hex $0 }
    END { check(); exit short }'
}
until openssl genrsa -out "$dir/server.key" 2048 2>/dev/null && full_length_key "$dir/server.key"; do :; done
openssl req -x509 -new -key "$dir/server.key" -days 365 -subj "/CN=localhost" \
  -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -out "$dir/server.crt" 2>/dev/null
openssl pkcs12 -export -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -passout pass: \
  -inkey "$dir/server.key" -in "$dir/server.crt" -out "$dir/server.pfx"
hash=$(openssl x509 -in "$dir/server.crt" -noout -fingerprint -sha1 | cut -d= -f2 | tr -d :)
openssl x509 -in "$dir/server.crt" -outform DER -out "$store/$hash.cer"
openssl rsa -in "$dir/server.key" -outform PVK -pvk-none -out "$store/$hash.pvk" 2>/dev/null
echo "export IXDALIN_SERVER_CERTIFICATE=$dir/server.pfx"
