/*
 * Runs as a Windows service that polls network printers and reports their data through per-brand
 * objects from CommonUtils. OnStart checks the Fast Startup registry value and asks PowerShell to
 * clear it when set. It then runs InitNew on a background thread, which loads local config files,
 * tests the network and starts the timers in runTask. Each periodic job runs on a static
 * System.Timers.Timer, and the jobs share the static ReadConfig members, chiefly machineConfigs
 * and CustomTime. Counter, exception and powder uploads act only on machines whose Brand is set.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using CommonUtils;
using CommonUtils.BrandObject;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using Microsoft.Win32;

namespace PrinterMessageService
{
    /// <summary>
    /// Entry point that hands one PrinterService instance to the service control manager.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[]
            {
                new PrinterService()
            };
            // ServiceBase.Run blocks for the life of the process and dispatches start and stop
            // requests to OnStart and OnStop.
            ServiceBase.Run(ServicesToRun);
        }
    }

    /// <summary>
    /// Holds the service lifecycle handlers and all scheduled jobs; the timers and their handlers
    /// are static, so their state belongs to the type rather than to one instance.
    /// </summary>
    public class PrinterService : ServiceBase
    {
        private IContainer components = null;

        public PrinterService()
        {
            // Creates the component container and sets ServiceName before the service control
            // manager calls OnStart.
            InitializeComponent();
        }

        /// <summary>
        /// Keeps OnStart short: the registry check and process launch run inline, and everything
        /// that may wait on the network runs on a separate thread.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            LogHelper.WriteLog("服务启动");

            // 检查并禁用快速启动（仅启用状态时才修改并提示重启）
            if (IsFastStartupEnabled())
            {
                LogHelper.WriteLog("检测到快速启动已开启，正在关闭...");
                // Launched only when HiberbootEnabled reads 1, so a machine already at 0 is left
                // untouched on each start; the change applies after a restart.
                DisableFastStartupRegistry();
                LogHelper.WriteLog("已禁用快速启动。需要重新启动才能使更改生效。");
            }
            else
            {
                LogHelper.WriteLog("快速启动已关闭，无需修改。");
            }

            // 初始化要等网络（最多重试 5 次），放到后台线程，OnStart 不超过服务启动时限
            new Thread(() =>
            {
                // An unhandled exception on a background thread would end the whole process, so
                // any init failure is only logged and the service keeps whatever timers were
                // already started.
                try
                {
                    InitNew();
                }
                catch (Exception e)
                {
                    LogHelper.WriteLog("初始化失败:" + e.Message);
                    LogHelper.TryCatchLog(e);
                }
            }) { IsBackground = true }.Start();
           
        }

        /// <summary>
        /// Only logs; the static timers are not stopped here and end with the process.
        /// </summary>
        protected override void OnStop()
        {
            LogHelper.WriteLog("服务停止");

        }

        /// <summary>
        /// 检查快速启动（Fast Startup / Hiberboot）是否已开启
        /// </summary>
        private bool IsFastStartupEnabled()
        {
            // Any registry error is logged and treated as "not enabled", so no change is
            // attempted.
            try
            {
                // OpenSubKey returns null when the Power key is absent, which falls through to
                // false.
                using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Power"))
                {
                    if (key != null)
                    {
                        object val = key.GetValue("HiberbootEnabled");
                        // Only a REG_DWORD arrives as an int; a missing value or another type also
                        // gives false. For example, 1 gives true, while 0 or 2 give false.
                        if (val != null && val is int)
                        {
                            int enabled = (int)val;
                            // 如果值为 1 则表示快速启动已开启
                            return enabled == 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("无法检查快速启动状态:" + ex.Message);
                LogHelper.TryCatchLog(ex);
            }

            // 如果无法确定或没有开启则返回 false
            return false;
        }

        /// <summary>
        /// 禁用快速启动（通过提升权限运行 PowerShell 修改注册表）
        /// </summary>
        private void DisableFastStartupRegistry()
        {
            // 需要管理员权限修改 HKLM 注册表，使用 ProcessStartInfo + Verb = "runas" 以触发 UAC
            try
            {
                // UseShellExecute must be true for the runas verb to apply; Process.Start returns
                // without waiting, so whether Set-ItemProperty succeeded is only seen when the
                // next start reads the registry again.
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = "Set-ItemProperty -Path 'HKLM:\\SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Power' -Name HiberbootEnabled -Value 0",
                    Verb = "runas",
                    UseShellExecute = true
                };

                // 启动并忽略结果
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                // Start failures, such as a declined elevation prompt, are logged and OnStart
                // carries on.
                LogHelper.WriteLog("禁用快速启动失败：" + ex.Message);
                LogHelper.TryCatchLog(ex);
            }
        }

        /// <summary>
        /// Walks InnerException down to the innermost exception; for example, a wrapper around an
        /// IOException returns the IOException. The argument must not be null.
        /// </summary>
        private static Exception BuildErrorMessage(Exception ex)
        {
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }

            return ex;
        }

        /// <summary>
        /// Start-up sequence driven by local machine, OID and value files in the base directory: it
        /// loads them, fills the interval settings, uploads once for every machine, then starts the
        /// timers and trims the logs.
        /// </summary>
        private void Init()
        {
            // 读取会查到的配置－－－机器
            ReadConfig.ReadMachineConfigs(AppDomain.CurrentDomain.BaseDirectory + "macad0ccbaca");


            // An empty list is only logged; the uploads below then loop over nothing.
            if (ReadConfig.machineConfigs.Count == 0)
            {
                LogHelper.WriteLog("查询机器配置失败");
            }
            foreach (var machineConfig in ReadConfig.machineConfigs)
            {
                // machineConfig? guards a null entry for this log line only.
                LogHelper.WriteLog("查询到机器配置：" + machineConfig?.MachineNo);
            }

            // 读取会查到的配置－－－Oid配置
            ReadConfig.ReadOidConfigs(AppDomain.CurrentDomain.BaseDirectory + "oidddfdff");

            // 获取取值配置
            ReadConfig.GetMateValueConfigs(AppDomain.CurrentDomain.BaseDirectory + "valueset");

            if (ReadConfig.MateValueConfigs == null || ReadConfig.MateValueConfigs.Count == 0)
            {
                LogHelper.WriteLog("查询取值配置失败");
            }

            ReadConfig.GetFindNumDatas();

            if (ReadConfig.FindNumDatas == null || ReadConfig.FindNumDatas.Count == 0)
            {
                LogHelper.WriteLog("查询异常数据配置失败");
            }

            // Fills ReadConfig.CustomTime from app settings, which runTask reads for its
            // intervals.
            GetLocalCustomTime();

            // Runs first because it sets each machine's Brand, and the counter, exception and
            // powder uploads skip machines whose Brand is empty.
            UploadMachineMsg(true);
            LogHelper.WriteLog("查询基本信息并上报结束");
            UploadCounter();
            LogHelper.WriteLog("查询计数器并上报结束");
            UploadException();
            LogHelper.WriteLog("查询状态并上报结束");
            UploadPowder();
            LogHelper.WriteLog("查询粉量并上报结束");

            runTask();
            LogHelper.WriteLog("定时任务启动完成");

            DataFunction.CleanLog();
        }

        /// <summary>
        /// 更改方案，去掉Oid和Mate配置，修改逻辑
        /// </summary>
        private void InitNew()
        {
            // 读取client_code码
            ReadConfig.GetCustomCode(AppDomain.CurrentDomain.BaseDirectory + LocalConfigFileName.CustomCode);
            // 读取Http获取的上报配置
            ReadConfig.GetHttpConfig(AppDomain.CurrentDomain.BaseDirectory + LocalConfigFileName.HttpConfig);
            // 读取Mac机器与编号的配置
            ReadConfig.GetMacMachineNumConfig(AppDomain.CurrentDomain.BaseDirectory + LocalConfigFileName.MacMachineNumConfig);
            // 当前版本
            ReadConfig.GetLatestVersion(AppDomain.CurrentDomain.BaseDirectory + LocalConfigFileName.LatestVersion);

            // Pings up to five times, so this can block for tens of seconds; OnStart runs this
            // method on its own thread for that reason.
            if (IsNetworkAvailableNew())
            {
                // The customer settings are looked up by the client code read above, so
                // GetCustomCode must run before this call.
                ReadConfig.FindCustomConfig(ReadConfig.CustomCode);
            }
            else
            {
                // With no network, the intervals come from app settings, so runTask still has a
                // CustomTime to read.
                GetLocalCustomTime();
            }

            DataFunction.CleanLog();
            // Machine discovery and the first uploads are not done here; runTask schedules them on
            // the 20-second initial upload timer, which retries until the network answers.
            runTask();
            LogHelper.WriteLog("定时任务启动完成");
        }

        /// <summary>
        /// Logs the current time followed by a fixed cutoff time and returns false in every case,
        /// so runTask always takes its full scheduling path.
        /// </summary>
        private bool CheckTime()
        {
            DateTime expire = DateTime.Now;
            DateTime futureTime = new DateTime(2025, 3, 1);

            int result = DateTime.Compare(expire, futureTime);

            var n = expire.ToString("yyyy-MM-dd HH:mm:ss");
            var m = futureTime.ToString("yyyy-MM-dd HH:mm:ss");

            var msg = n + m;

            LogHelper.WriteLog(msg);
            return false;
        }

        /// <summary>
        /// 上报本地机器基本信息（是否需要每一个都上报）
        /// </summary>
        private static void UploadMachineMsg(bool isUpload = true)
        {
            // For each configured machine, finds a brand over SNMP if none is set, maps it to the
            // Brand enum, and keeps it only if a brand object exists for it.
            foreach (var machine in ReadConfig.machineConfigs)
            {
                // A brand already set on an earlier pass skips the SNMP lookup, so each timer run
                // queries only machines that are still unknown.
                if (string.IsNullOrEmpty(machine.Brand))
                {
                    foreach (var printerOid in ReadConfig.printerOidConfigs.Brand)
                    {
                        // Tries each Brand OID in configured order and stops at the first one that
                        // returns a non-empty value.
                        var snmpData = SnmpHelper.GetDataByOid(printerOid.Oid, machine.IpAddress, machine.Port);

                        // Any non-empty reply is taken as the brand; only replies containing
                        // KONICA are normalized here, with a case-sensitive match, to "KONICA
                        // MINOLTA".
                        machine.Brand = snmpData.FirstOrDefault()?.Value;
                        if (!string.IsNullOrEmpty(machine.Brand))
                        {
                            if (machine.Brand.Contains("KONICA MINOLTA") || machine.Brand.Contains("KONICA"))
                            {
                                machine.Brand = "KONICA MINOLTA";
                            }

                            break;
                        }
                    }

                    // Fallback: BrandAndMode replies carry brand and model text together, so only
                    // recognised makers are pulled out, case-insensitively. For example, "konica
                    // minolta plus model text" becomes "KONICA MINOLTA", while an unknown maker
                    // leaves Brand empty and the next OID is tried.
                    if (string.IsNullOrEmpty(machine.Brand))
                    {
                        // 查询BrandAndMode
                        foreach (var printerOid in ReadConfig.printerOidConfigs.BrandAndMode)
                        {
                            var snmpData = SnmpHelper.GetDataByOid(printerOid.Oid, machine.IpAddress, machine.Port);

                            var brand = snmpData.FirstOrDefault()?.Value;

                            if (brand != null)
                            {
                                if (brand.Contains("KONICA MINOLTA", StringComparison.OrdinalIgnoreCase) ||
                                    brand.Contains("KONICA", StringComparison.OrdinalIgnoreCase))
                                {
                                    machine.Brand = "KONICA MINOLTA";
                                }
                                else if (brand.Contains("Xerox", StringComparison.OrdinalIgnoreCase))
                                {
                                    machine.Brand = "Xerox";
                                }
                            }

                            if (!string.IsNullOrEmpty(machine.Brand))
                            {
                                break;
                            }
                        }
                    }
                }

                // A machine with no brand is skipped for this run and stays empty, so the other
                // uploads ignore it too.
                if (string.IsNullOrEmpty(machine.Brand))
                {
                    LogHelper.WriteLog("查询不到品牌：" + machine?.MachineNo + " 机器ip:" + machine.IpAddress + " 机器端口:" + machine.Port);
                    continue;
                }

                // The brand string is matched against the Brand enum descriptions, and
                // CreateBrandObject picks the per-brand implementation.
                var brandNew = DataFunction.GetEnumByDescription<Brand>(machine.Brand);
                var brandObjectNew = BaseObject.CreateBrandObject(brandNew);

                // Clearing Brand here makes the counter, exception and powder loops skip this
                // machine; they call the brand object without a null check.
                if (brandObjectNew == null)
                {
                    LogHelper.WriteLog("不支持查询到的品牌：" + machine?.Brand + " 机器ip:" + machine.IpAddress + " 机器端口:" + machine.Port);
                    machine.Brand = string.Empty;
                    continue;
                }

                // Rewrites Brand to the enum's description so later lookups in the upload loops
                // match it exactly.
                machine.Brand = DataFunction.GetEnumDescription(brandNew);

                //  上报
                if (isUpload)
                {
                    // With isUpload false (the periodic timer), brands are refreshed but no base
                    // information is sent.
                    brandObjectNew.UploadMachineMsg(machine);
                }
            }
        }

        /// <summary>
        /// Schedules every periodic job, converting each interval from minutes in
        /// ReadConfig.CustomTime to milliseconds; for example, 10 minutes gives 10 * 60 * 1000 =
        /// 600,000 ms. CustomTime must be set first, and a zero or negative minute value makes the
        /// Interval setter throw. Handlers are added with +=, so this must run once per process, or
        /// every job would run twice per tick.
        /// </summary>
        private void runTask()
        {
            // 测试到期后禁止访问的新逻辑
            bool checkTime = CheckTime();
            // On this path only the update checks are scheduled and the other jobs are never
            // started.
            if (checkTime)
            {
                _checkServiceTimer.Interval = ReadConfig.CustomTime.checkServiceTime * 60 * 1000;
                _checkServiceTimer.Elapsed += CheckServiceTimer_Elapsed;
                _checkServiceTimer.AutoReset = true;
                _checkServiceTimer.Enabled = true;
                _startCheckServiceTimer.Interval = 5 * 1000;
                _startCheckServiceTimer.Elapsed += StartCheckServiceTimer_Elapsed;
                _startCheckServiceTimer.AutoReset = false;
                _startCheckServiceTimer.Enabled = true;

                LogHelper.WriteLog("授权到期，停止启动相关服务");

                return;
            }

            // The counter default of 120 minutes gives 7,200,000 ms.
            _uploadCounterTimer.Interval = ReadConfig.CustomTime.uploadCounterTime * 60 * 1000;
            _uploadCounterTimer.Elapsed += UploadCounterTimer_Elapsed;
            _uploadCounterTimer.AutoReset = true;
            _uploadCounterTimer.Enabled = true;

            // The exception default of 10 minutes gives 600,000 ms, the shortest of the defaults.
            _uploadExceptionTimer.Interval = ReadConfig.CustomTime.uploadExceptionTime * 60 * 1000;
            _uploadExceptionTimer.Elapsed += UploadExceptionTimer_Elapsed;
            _uploadExceptionTimer.AutoReset = true;
            _uploadExceptionTimer.Enabled = true;

            _uploadPowderTimer.Interval = ReadConfig.CustomTime.uploadPowerTime * 60 * 1000;
            _uploadPowderTimer.Elapsed += UploadPowderTimer_Elapsed;
            _uploadPowderTimer.AutoReset = true;
            _uploadPowderTimer.Enabled = true;

            // Fixed at one day: 24 * 60 * 60 * 1000 = 86,400,000 ms.
            _cleanLogTimer.Interval = 24 * 60 * 60 * 1000;
            _cleanLogTimer.Elapsed += CleanLogTimer_Elapsed;
            _cleanLogTimer.AutoReset = true;
            _cleanLogTimer.Enabled = true;


            _uploadMachineMsgTimer.Interval = ReadConfig.CustomTime.uploadMachineMsgTime * 60 * 1000;
            _uploadMachineMsgTimer.Elapsed += UploadMachineMsgTimer_Elapsed;
            _uploadMachineMsgTimer.AutoReset = true;
            _uploadMachineMsgTimer.Enabled = true;

            // 软件更新定时检查
            _checkServiceTimer.Interval = ReadConfig.CustomTime.checkServiceTime * 60 * 1000;
            // Periodic update check; the default of 1440 minutes is one day.
            _checkServiceTimer.Elapsed += CheckServiceTimer_Elapsed;
            _checkServiceTimer.AutoReset = true;
            _checkServiceTimer.Enabled = true;
            // A one-shot timer runs the first update check 5 seconds after start instead of
            // waiting a full period.
            _startCheckServiceTimer.Interval = 5 * 1000;
            _startCheckServiceTimer.Elapsed += StartCheckServiceTimer_Elapsed;
            _startCheckServiceTimer.AutoReset = false;
            _startCheckServiceTimer.Enabled = true;

            // One-shot 20-second timer for the first brand discovery and uploads; its handler
            // restarts it after a failure, giving a retry every 20 seconds until one pass
            // succeeds.
            _initialUploadTimer.Interval = 20 * 1000;
            _initialUploadTimer.Elapsed += InitialUploadTimer_Elapsed;
            _initialUploadTimer.AutoReset = false;
            _initialUploadTimer.Enabled = true;

            // Hourly (1000 * 60 * 60 = 3,600,000 ms) reload of the server's interval settings.
            _refreshConfigTimer.Interval = 1000 * 60 * 60;
            _refreshConfigTimer.Elapsed += RefreshConfigTimer_Elapsed;
            _refreshConfigTimer.AutoReset = true;
            _refreshConfigTimer.Enabled = true;

            // Hourly rescan of the local machine list.
            _localMachineTimer.Interval = 1000 * 60 * 60;
            _localMachineTimer.Elapsed += LocalMachineTimer_Elapsed;
            _localMachineTimer.AutoReset = true;
            _localMachineTimer.Enabled = true;
        }

        /// <summary>
        /// Builds CustomTime from app.config keys; each value falls back to a default when its
        /// converted setting is not above zero, so a missing uploadExceptionTime yields 10 minutes.
        /// </summary>
        private void GetLocalCustomTime()
        {
            double cTime = 120;

            if (DataFunction.ConvertToDouble(ConfigurationSettings.AppSettings["uploadCounterTime"]) > 0)
            {
                cTime = DataFunction.ConvertToDouble(ConfigurationSettings.AppSettings["uploadCounterTime"]);
            }


            double eTime = 10;

            if (DataFunction.ConvertToDouble(ConfigurationSettings.AppSettings["uploadExceptionTime"]) > 0)
            {
                eTime = DataFunction.ConvertToDouble(ConfigurationSettings.AppSettings["uploadExceptionTime"]);
            }


            double pTime = 120;

            if (DataFunction.ConvertToDouble(ConfigurationSettings.AppSettings["uploadPowerTime"]) > 0)
            {
                pTime = DataFunction.ConvertToDouble(ConfigurationSettings.AppSettings["uploadPowerTime"]);
            }


            double mTime = 120;

            if (DataFunction.ConvertToDouble(ConfigurationSettings.AppSettings["uploadMachineMsgTime"]) > 0)
            {
                mTime = DataFunction.ConvertToDouble(ConfigurationSettings.AppSettings["uploadMachineMsgTime"]);
            }


            // The update check default is 1440 minutes, one day.
            double sTime = 1440;
            if (DataFunction.ConvertToDouble(ConfigurationSettings.AppSettings["checkServiceTime"]) > 0)
            {
                sTime = DataFunction.ConvertToDouble(ConfigurationSettings.AppSettings["checkServiceTime"]);
            }

            // Replaces the shared CustomTime object as a whole rather than editing fields.
            ReadConfig.CustomTime = new CustomTime()
            {
                checkServiceTime = sTime,
                uploadCounterTime = cTime,
                uploadExceptionTime = eTime,
                uploadMachineMsgTime = mTime,
                uploadPowerTime = pTime,
            };
        }

        private static void UploadCounterTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UploadCounter();

            // The real period follows uploadCounterTime, which RefreshConfigTimer_Elapsed can
            // change at runtime.
            LogHelper.WriteLog("两小时执行一次，上报计数器");
        }

        private static void UploadExceptionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UploadException();
            LogHelper.WriteLog("每十分钟执行一次，查询异常");
        }

        private static void UploadPowderTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UploadPowder();
            LogHelper.WriteLog("两小时执行一次，上报粉量");
        }

        private static void CleanLogTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // A failed cleanup is logged and the daily timer keeps running.
                DataFunction.CleanLog();
            }
            catch (Exception exception)
            {
                LogHelper.WriteLog("清除日志异常：" + exception.Message);
            }
        }

        private static void UploadMachineMsgTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            LogHelper.WriteLog("查询机器基本信息且上报");
            // Passes false, so this run only fills in missing brands and does not upload base
            // information.
            UploadMachineMsg(false);
        }

        private static void CheckServiceTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            CheckService();
        }

        private static void StartCheckServiceTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            LogHelper.WriteLog("开始检测更新");
            CheckService();
            // AutoReset is false, so this fires once, 5 seconds after runTask; Stop leaves it
            // disabled.
            _startCheckServiceTimer.Stop();
        }

        private static void InitialUploadTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            LogHelper.WriteLog("开始执行初始上传");

            // On no network or any exception the handler calls Start again, and because AutoReset
            // is false it fires again 20 seconds later; only a full pass ends in Stop.
            if (!IsNetworkAvailable())
            {
                LogHelper.WriteLog("网络连接失败，取消初始上传");
                _initialUploadTimer.Start();
                return;
            }

            try
            {
                // Loads OID, value and counter data, then the machine list, before
                // UploadMachineMsg assigns brands; the later uploads skip machines without a
                // Brand.
                GetBaseConfig();
                ReadConfig.GetLocalMachineConfigs();
                UploadMachineMsg(true);
                LogHelper.WriteLog("查询基本信息并上报结束");
                UploadCounter();
                LogHelper.WriteLog("查询计数器并上报结束");
                UploadException();
                LogHelper.WriteLog("查询状态并上报结束");
                UploadPowder();
                LogHelper.WriteLog("查询粉量并上报结束");

                _initialUploadTimer.Stop();
            }
            catch (Exception exception)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("\r\n****************************异常文本****************************");
                sb.AppendLine("\r\n【出现时间】：" + DateTime.Now);
                if (exception != null)
                {
                    // Logs the innermost exception's type, message, source and stack instead of
                    // those of the outer wrapper.
                    exception = BuildErrorMessage(exception);

                    sb.Append("\r\n【异常类型】：" + exception.ToString());
                    sb.Append("\r\n【异常信息】：" + exception.Message);
                    sb.Append("\r\n【错误源】：" + exception.Source);
                    sb.Append("\r\n【堆栈信息】：" + exception.StackTrace);
                }

                LogHelper.WriteLog("初始上传失败：" + sb.ToString());
                _initialUploadTimer.Start();
            }
        }

        /// <summary>
        /// Fetches the customer interval settings by client code every hour and retunes only the
        /// timers whose minute value changed; a failed request leaves every interval as it was.
        /// </summary>
        private static void RefreshConfigTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            GetBaseConfig();

            var execute = UploadHttpData.FindCustomConfig(ReadConfig.CustomCode);

            if (!execute.IsOk)
            {
                return;
            }

            // 检查/上传时间配置
            var customTime = JsonConvert.DeserializeObject<CustomTime>(execute.Value.ToString());

            // Setting Interval on a running System.Timers.Timer restarts its countdown, so
            // unchanged values are skipped to avoid pushing back their next run.
            if (!ReadConfig.CustomTime.checkServiceTime.Equals(customTime.checkServiceTime))
            {
                _checkServiceTimer.Interval = customTime.checkServiceTime * 60 * 1000;
            }

            if (!ReadConfig.CustomTime.uploadCounterTime.Equals(customTime.uploadCounterTime))
            {
                _uploadCounterTimer.Interval = customTime.uploadCounterTime * 60 * 1000;
            }

            if (!ReadConfig.CustomTime.uploadExceptionTime.Equals(customTime.uploadExceptionTime))
            {
                _uploadExceptionTimer.Interval = customTime.uploadExceptionTime * 60 * 1000;
            }

            if (!ReadConfig.CustomTime.uploadMachineMsgTime.Equals(customTime.uploadMachineMsgTime))
            {
                _uploadMachineMsgTimer.Interval = customTime.uploadMachineMsgTime * 60 * 1000;
            }

            if (!ReadConfig.CustomTime.uploadPowerTime.Equals(customTime.uploadPowerTime))
            {
                _uploadPowderTimer.Interval = customTime.uploadPowerTime * 60 * 1000;
            }

            // Stored last, so each comparison above is made against the previous settings.
            ReadConfig.CustomTime = customTime;
        }

        private static void LocalMachineTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            LogHelper.WriteLog("开始查询本地机器");
            // Refreshes ReadConfig.machineConfigs, the list that every upload loop iterates.
            ReadConfig.GetLocalMachineConfigs();
        }


        private static void GetBaseConfig()
        {
            // Reloads three sets of shared ReadConfig data; called before the initial upload and
            // on each hourly refresh.
            ReadConfig.GetOidData();
            ReadConfig.GetValueConfig();
            ReadConfig.GetFindNumDatas();
        }

        /// <summary>
        /// Maps each non-empty Brand back to its enum and uploads through a new brand object; it
        /// relies on Brand being empty or a supported brand, as UploadMachineMsg leaves it.
        /// </summary>
        private static void UploadCounter()
        {
            foreach (var machine in ReadConfig.machineConfigs)
            {
                if (!string.IsNullOrEmpty(machine.Brand))
                {
                    var brand = DataFunction.GetEnumByDescription<Brand>(machine.Brand);
                    var brandObject = BaseObject.CreateBrandObject(brand);
                    brandObject.UploadCounter(machine);
                }
            }
        }

        /// <summary>
        /// Same per-brand dispatch as UploadCounter, for device status and faults.
        /// </summary>
        private static void UploadException()
        {
            foreach (var machine in ReadConfig.machineConfigs)
            {
                if (!string.IsNullOrEmpty(machine.Brand))
                {
                    var brand = DataFunction.GetEnumByDescription<Brand>(machine.Brand);
                    var brandObject = BaseObject.CreateBrandObject(brand);
                    brandObject.UploadException(machine);
                }
            }
        }

        /// <summary>
        /// Same per-brand dispatch as UploadCounter, for toner levels.
        /// </summary>
        private static void UploadPowder()
        {
            foreach (var machine in ReadConfig.machineConfigs)
            {
                if (!string.IsNullOrEmpty(machine.Brand))
                {
                    var brand = DataFunction.GetEnumByDescription<Brand>(machine.Brand);

                    var brandObject = BaseObject.CreateBrandObject(brand);

                    brandObject.UploadPowder(machine);
                }
            }
        }

        /// <summary>
        /// Asks the server for the latest version; when the number differs from the local one, it
        /// downloads and unpacks the package, records the new number, then hands over to
        /// UpdateService.
        /// </summary>
        private static void CheckService()
        {
            // Encrypted from the current version before LatestVersion is overwritten below, so
            // UpdateService receives the old value.
            var encryptVersionCode = CryptoHelper.Encrypt(ReadConfig.LatestVersion);

            LogHelper.WriteLog("当前版本:" + ReadConfig.LatestVersion);

            var execute = UploadHttpData.FindLatestVersion();

            // 保存文件路径
            var filePath = AppDomain.CurrentDomain.BaseDirectory +
                           "updateService\\downloadFile\\file.zip";

            JObject versionObject = null;


            if (execute.IsOk)
            {
                try
                {
                    // A reply that is not a JSON object ends the check without updating.
                    versionObject = JObject.Parse(execute.Value.ToString());
                }
                catch (Exception)
                {
                    LogHelper.WriteLog("没有查询到版本，不更新");
                    return;
                }

                // 现版本是服务端的最新版本则退出
                if (versionObject["versionNumber"].ToString().Equals(ReadConfig.LatestVersion))
                {
                    LogHelper.WriteLog("版本已是最新，不用更新");
                    return;
                }

                // installFile holds a JSON string of its own, so it is parsed again to read url.
                var installFile = JObject.Parse(versionObject["installFile"].ToString());

                var download = UploadHttpData.DownloadLatestFile(installFile["url"].ToString(), filePath);

                // A failed download stops here, before anything is unpacked or the version is
                // changed.
                if (!download.IsOk)
                {
                    return;
                }
            }
            else
            {
                LogHelper.WriteLog("检查更新失败:" + execute.Message);
                return;
            }

            LogHelper.WriteLog("文件开始解压");
            // 解压文件
            try
            {
                // Unpacks next to the zip; a failure returns before the version file is written,
                // so the next check tries again.
                DataFunction.UnZip(filePath, AppDomain.CurrentDomain.BaseDirectory + "updateService\\downloadFile");
            }
            catch (Exception exception)
            {
                LogHelper.WriteLog("文件解压失败：" + exception.Message);
                return;
            }

            LogHelper.WriteLog("写入新版本");
            // 写入新版本
            ReadConfig.LatestVersion = versionObject?["versionNumber"].ToString();

            // Persisted so the next start reads the new number through GetLatestVersion.
            DataFunction.WriteTextToFile(AppDomain.CurrentDomain.BaseDirectory + LocalConfigFileName.LatestVersion,
                ReadConfig.LatestVersion);

            LogHelper.WriteLog("新版本号：" + ReadConfig.LatestVersion);

            // 没有问题后更新服务
            var result = DataFunction.UpdateService(encryptVersionCode);

            // The version file already holds the new number at this point, so later checks compare
            // against it.
            if (!result.IsOk)
            {
                LogHelper.WriteLog("更新服务失败:" + result.Message);
            }
        }

        /// <summary>
        /// Sends a single ping to a fixed public host; any exception, such as a failed name lookup,
        /// counts as offline.
        /// </summary>
        public static bool IsNetworkAvailable()
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply reply = ping.Send("www.baidu.com");
                    return reply.Status == IPStatus.Success; // 能 ping 通，说明外网可用
                }
            }
            catch
            {
                return false; // 发生异常，认为无网络
            }
        }

        /// <summary>
        /// 检测客户网络那是否可用
        /// </summary>
        /// <returns></returns>
        public static bool IsNetworkAvailableNew()
        {
            // Makes five attempts with a 5-second wait after each failure, including the last.
            // Ping.Send's default timeout is also 5 seconds, so an unreachable host can block for
            // about 5 * (5 + 5) = 50 seconds before returning false.
            int retryCount = 5; // 最大重试次数
            int delay = 5000; // 每次重试间隔（5秒）

            for (int i = 0; i < retryCount; i++)
            {
                try
                {
                    using (Ping ping = new Ping())
                    {
                        PingReply reply = ping.Send("www.baidu.com");
                        if (reply.Status == IPStatus.Success)
                        {
                            return true; // ✅ 网络可用
                        }
                    }
                }
                catch
                {
                }

                Thread.Sleep(delay); // ⏳ 等待 5 秒后重试
            }

            return false; // ❌ 网络不可用
        }

        /// <summary>
        /// Releases the designer container and then the ServiceBase resources; the static timers
        /// are not part of either.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Sets the runtime ServiceName; the installer registers its own name separately.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = "Service1";
        }

        #endregion

        /// <summary>
        /// Static and shared with the static handlers, which use them to restart or retune
        /// themselves.
        /// </summary>
        private static System.Timers.Timer _uploadCounterTimer = new System.Timers.Timer();
        private static System.Timers.Timer _uploadExceptionTimer = new System.Timers.Timer();

        private static System.Timers.Timer _uploadPowderTimer = new System.Timers.Timer();
        private static System.Timers.Timer _cleanLogTimer = new System.Timers.Timer();

        private static System.Timers.Timer _uploadMachineMsgTimer = new System.Timers.Timer();
        private static System.Timers.Timer _checkServiceTimer = new System.Timers.Timer();
        private static System.Timers.Timer _startCheckServiceTimer = new System.Timers.Timer();
        private static System.Timers.Timer _initialUploadTimer = new System.Timers.Timer();

        private static System.Timers.Timer _refreshConfigTimer = new System.Timers.Timer();
        private static System.Timers.Timer _localMachineTimer = new System.Timers.Timer();
    }
}
