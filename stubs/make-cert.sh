#!/usr/bin/env bash
# Stand-in for the user's USB token (a device): makes a software RSA-2048 sha256RSA certificate with
# its key and adds it to Mono's user store "My", where the program looks for the user's certificate.
# usage: stubs/make-cert.sh "COMMON NAME" DIR   (leaves DIR/cert.pem, DIR/key.pem, DIR/user.pfx)
set -e
name=${1:-Token User}
dir=${2:-$(mktemp -d)}
mkdir -p "$dir"
openssl req -x509 -newkey rsa:2048 -sha256 -days 730 -nodes -subj "/CN=$name" \
  -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
# Mono's BTLS reads only PKCS#12 made with these algorithms.
openssl pkcs12 -export -inkey "$dir/key.pem" -in "$dir/cert.pem" -out "$dir/user.pfx" -passout pass:PASS \
  -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
certmgr -add -c -p PASS My "$dir/user.pfx" >/dev/null
echo "$dir"
