#!/usr/bin/env bash
# Starts Debian's ngircd on 127.0.0.1 for tries and tests: plain IRC on 6667, TLS on 6697 with a
# self-signed certificate. `tests/ngircd.sh stop` stops it.
set -e
dir=/tmp/ircclient-ngircd
if [ "${1:-}" = stop ]; then
	[ -f $dir/pid ] && kill "$(cat $dir/pid)" 2>/dev/null || true
	exit 0
fi
mkdir -p $dir
[ -f $dir/key.pem ] || openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN=127.0.0.1 \
	-keyout $dir/key.pem -out $dir/cert.pem 2>/dev/null
cat > $dir/ngircd.conf <<CONF
[Global]
	Name = irc.test.local
	Info = test server
	Listen = 127.0.0.1
	Ports = 6667
[Limits]
	MaxConnectionsIP = 0
	MaxNickLength = 30
[Options]
	DNS = no
	Ident = no
	PAM = no
[SSL]
	CertFile = $dir/cert.pem
	KeyFile = $dir/key.pem
	Ports = 6697
CONF
ngircd -n -f $dir/ngircd.conf > $dir/log.txt 2>&1 &
echo $! > $dir/pid
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/6667) 2>/dev/null && exit 0; sleep 0.2; done
echo "ngircd did not start:" >&2; cat $dir/log.txt >&2; exit 1
