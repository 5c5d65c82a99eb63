#!/usr/bin/env bash
# Installs or updates the Linux agent from its monitoring server (the broker):
#   install.sh -s BROKER      e.g. install.sh -s http://127.0.0.1
# puts the agent files that the broker serves (agent.tar.gz) into /usr/sbin/servermonitoringagent
# and records BROKER in brokerInfos.txt and the broker's version in version.txt.
set -euo pipefail
broker=""
while getopts "s:" option; do
  case $option in
    s) broker=$OPTARG ;;
    *) exit 1 ;;
  esac
done
[ -n "$broker" ] || { echo "usage: install.sh -s BROKER" >&2; exit 1; }
folder=/usr/sbin/servermonitoringagent
mkdir -p "$folder"
wget -qO- "$broker:7778/download/agent.tar.gz" | tar -xz -C "$folder"
echo "$broker" > "$folder/brokerInfos.txt"
wget -qO "$folder/version.txt" "$broker:7778/download/version.txt"
