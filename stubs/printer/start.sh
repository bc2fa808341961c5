#!/usr/bin/env bash
# 替身：一台打印机。Debian 的 snmpd 在自建的网络命名空间 printer-ns 里运行（veth 对、私有测试地址、固定 MAC），
# 主机侧加一条永久邻居记录，所以 arp -a 能列出它；流量只到这个命名空间。需要 root。
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
PRINTER_IP=${PRINTER_IP:-10.213.0.2}
PRINTER_MAC=${PRINTER_MAC:-02:42:0a:d5:00:02}
bash "$here/stop.sh"
ip netns add printer-ns
ip link add veth-prt-h type veth peer name veth-prt-p
ip link set veth-prt-p netns printer-ns
ip addr add "${PRINTER_IP%.*}.1/24" dev veth-prt-h
ip link set veth-prt-h up
ip netns exec printer-ns ip link set lo up
ip netns exec printer-ns ip link set veth-prt-p address "$PRINTER_MAC"
ip netns exec printer-ns ip addr add "$PRINTER_IP/24" dev veth-prt-p
ip netns exec printer-ns ip link set veth-prt-p up
ip neigh replace "$PRINTER_IP" lladdr "$PRINTER_MAC" dev veth-prt-h nud permanent
MIBS= ip netns exec printer-ns snmpd -C -c "$here/snmpd.conf" -p /run/printer-snmpd.pid -Lf /tmp/printer-snmpd.log "udp:$PRINTER_IP:161"
echo "打印机替身：$PRINTER_IP（MAC $PRINTER_MAC），snmpd 日志 /tmp/printer-snmpd.log"
