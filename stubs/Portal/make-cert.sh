#!/usr/bin/env bash
# Stands in for the club portal server that cannot be had here: makes its self-signed certificate
# (once), in DIR (default: cert/ beside this script), with a hash-named link so that
# SSL_CERT_DIR=DIR:/etc/ssl/certs makes clients trust it.
set -euo pipefail
dir="${1:-$(cd "$(dirname "$0")" && pwd)/cert}"
mkdir -p "$dir"
cd "$dir"
if [ ! -s portal.crt ] || [ ! -s portal.key ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -subj "/CN=localhost" \
        -keyout portal.key -out portal.crt \
        -addext "subjectAltName=DNS:localhost,IP:127.0.0.1,IP:::1,DNS:m.memberportal.example" \
        -addext "basicConstraints=critical,CA:TRUE" \
        -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" \
        -addext "extendedKeyUsage=serverAuth" 2>/dev/null
    chmod 600 portal.key
fi
hash="$(openssl x509 -hash -noout -in portal.crt)"
[ -e "$hash.0" ] || ln -sf portal.crt "$hash.0"
echo "$dir"
