#!/usr/bin/env bash
# Installs what a clean Debian machine lacks: Mono, and snmpd (the stand-in printer for SNMP).
set -e
need=""
command -v mono >/dev/null 2>&1 && command -v mono-service >/dev/null 2>&1 || need="$need mono-complete"
command -v snmpd >/dev/null 2>&1 || need="$need snmpd snmp"
if [ -n "$need" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need
fi
# Windows always has the LocalMachine "My" certificate store; Mono keeps it here and makes it only on demand.
mkdir -p /usr/share/.mono/certs/My
