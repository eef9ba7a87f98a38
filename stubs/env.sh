# Sourced by run.sh and test.sh: the certificate of the portal stand-in, its trust, and the
# release-information host mapped to this machine (only as root, and only once).
[ -x stubs/Portal/make-cert.sh ] && stubs/Portal/make-cert.sh >/dev/null
if [ "$(id -u)" = 0 ] && ! grep -q 'm\.memberportal\.example' /etc/hosts; then
    echo "127.0.0.1 m.memberportal.example" >> /etc/hosts
fi
export SSL_CERT_DIR="$PWD/stubs/Portal/cert:${SSL_CERT_DIR:-/etc/ssl/certs}"
