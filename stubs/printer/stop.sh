#!/usr/bin/env bash
# 停止打印机替身：结束 snmpd，删除网络命名空间与 veth
if [ -f /run/printer-snmpd.pid ]; then kill "$(cat /run/printer-snmpd.pid)" 2>/dev/null; rm -f /run/printer-snmpd.pid; fi
ip link del veth-prt-h 2>/dev/null
ip netns del printer-ns 2>/dev/null
exit 0
