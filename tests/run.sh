#!/usr/bin/env bash
# 构建全部项目，启动替身，在 mono（Xvfb）下跑全部测试
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build PrinterMonitor.slnx -nologo -v q
export MONO_IOMAP=all
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
# 服务用 ping www.baidu.com 判断网络：指向本机
grep -q "www.baidu.com" /etc/hosts || echo "127.0.0.1 www.baidu.com" >> /etc/hosts
# 打印机替身（网络命名空间里的 snmpd），跑完即停
bash stubs/printer/start.sh
trap 'bash stubs/printer/stop.sh' EXIT
out=$(mktemp)
status=0
timeout 1200 xvfb-run -a mono "$runner" tests/PrinterMonitor.Tests/bin/Debug/PrinterMonitor.Tests.dll -noshadow 2>&1 | tee "$out" || status=$?
python3 - "$out" <<'PY'
import re, sys
m = re.search(r'Total: (\d+), Errors: (\d+), Failed: (\d+), Skipped: (\d+)', open(sys.argv[1]).read())
if m:
    total, errors, failed, skipped = map(int, m.groups())
    print(f'{total - failed - skipped} passed, {failed + errors} failed, {skipped} skipped')
PY
exit $status
