/*
 * Runs the service on mono through ServiceRunner. RunningService copies the built service into a
 * temp folder and seeds its encrypted settings and one old and one recent log. It makes the server
 * offer version 2.0.0, then starts the service in its own AppDomain. ServiceProbe is created
 * inside that AppDomain because the service's static timers live there, and it reads them and
 * fires the settings refresh by reflection. FailingUpdate runs an updater's entry point while the
 * downloaded file is held open. The remaining classes check timers, uploads, update, rollback and
 * the neighbour-table lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using CommonUtils;
using ServiceHost;
using Xunit;

namespace PrinterMonitor.Tests
{
    /// <summary>
    /// 服务的一次运行：临时目录里的服务副本，经宿主替身启动；服务器替身给出定时设置和新版本 2.0.0
    /// </summary>
    public sealed class RunningService : IDisposable
    {
        /// <summary>
        /// Each RunningService owns its own server instance and disposes it last.
        /// </summary>
        public StandIns StandIns { get; } = new StandIns();
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "service-" + Guid.NewGuid().ToString("N"));
        public ServiceRunner Runner { get; }
        public ServiceProbe Probe { get; }

        public RunningService()
        {
            string data = StandIns.Server.DataDirectory;
            // Intervals are given in minutes for customer C001, and the service turns them into
            // timer milliseconds, for example 2 into 120000.
            File.WriteAllText(Path.Combine(data, "time-config.json"),
                "{\"C001\":{\"uploadCounterTime\":2,\"uploadExceptionTime\":3,\"uploadPowerTime\":4,\"uploadMachineMsgTime\":5,\"checkServiceTime\":6}}");
            // The local copy is at 1.0.0, so the service should pick up this 2.0.0 package.
            File.WriteAllText(Path.Combine(data, "versions.json"), "{\"2\":{\"versionNumber\":\"2.0.0\",\"installFile\":{\"file\":\"service-2.zip\"}}}");
            using (var zip = ZipFile.Open(Path.Combine(data, "files", "service-2.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("readme.txt").Open()))
            {
                writer.Write("2.0.0");
            }

            StandIns.CopyDirectory(Path.Combine(Repository.Root, "PrinterMessageService", "bin", "Debug"), Folder);
            File.WriteAllText(Path.Combine(Folder, "readme.txt"), "1.0.0");
            DataFunction.WriteTextToFile(Path.Combine(Folder, LocalConfigFileName.CustomCode), "C001");
            DataFunction.WriteTextToFile(Path.Combine(Folder, LocalConfigFileName.HttpConfig), "{\"ip\":\"" + StandIns.Url + "\",\"user\":\"\",\"password\":\"\"}");
            DataFunction.WriteTextToFile(Path.Combine(Folder, LocalConfigFileName.MacMachineNumConfig), "[{\"Mac\":\"02-42-0A-D5-00-02\",\"MachineNumber\":\"M-S\"}]");
            DataFunction.WriteTextToFile(Path.Combine(Folder, LocalConfigFileName.LatestVersion), "1.0.0");
            File.WriteAllText(Path.Combine(Folder, "log", "old-log.txt"), "");
            // The old log is 31 days old and the recent one 29, so startup cleanup must delete the
            // first and keep the second.
            File.SetLastWriteTime(Path.Combine(Folder, "log", "old-log.txt"), DateTime.Now.AddDays(-31));
            File.WriteAllText(Path.Combine(Folder, "log", "recent-log.txt"), "");
            File.SetLastWriteTime(Path.Combine(Folder, "log", "recent-log.txt"), DateTime.Now.AddDays(-29));

            // Create makes the AppDomain whose base folder ends in a separator, so the service
            // resolves its files inside the copy.
            Runner = ServiceRunner.Create(Path.Combine(Folder, "PrinterMessageService.exe"));
            Runner.Start();
            // The probe must run in the service's AppDomain to see its statics, and its calls are
            // marshalled back to the test domain.
            Probe = (ServiceProbe)Runner.Domain.CreateInstanceFromAndUnwrap(typeof(ServiceProbe).Assembly.Location, typeof(ServiceProbe).FullName);
            // 初始化在后台线程：等定时器都设好
            WaitFor(() => Probe.Interval("_localMachineTimer") == 60 * 60000, 60);
        }

        /// <summary>
        /// Checks every 500 ms for up to seconds * 2 tries, then tests once more and returns that
        /// result. With 30 seconds it sleeps at most 60 times, and a condition met on the final
        /// check still counts.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            for (int i = 0; i < seconds * 2 && !condition(); i++)
            {
                Thread.Sleep(500);
            }
            return condition();
        }

        public void Dispose()
        {
            // Stop runs OnStop inside the domain, so it must come before the domain is unloaded.
            // The server goes last so the service can still reach it while stopping.
            Runner.Stop();
            AppDomain.Unload(Runner.Domain);
            StandIns.Dispose();
        }
    }

    /// <summary>
    /// 在服务的 AppDomain 里读取服务的定时器
    /// </summary>
    public class ServiceProbe : MarshalByRefObject
    {
        /// <summary>
        /// The type is looked up among the current domain's assemblies, so this works only inside
        /// the service's AppDomain.
        /// </summary>
        private static Type Service => AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == "PrinterMessageService").GetType("PrinterMessageService.PrinterService");

        public double Interval(string timer)
        {
            // The timers are private static fields, and Interval is in milliseconds.
            return ((System.Timers.Timer)Service.GetField(timer, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Interval;
        }

        /// <summary>
        /// 触发每小时一次的定时设置刷新
        /// </summary>
        public void RefreshTimerSettings()
        {
            // The handler is static and is called with a null sender and null arguments.
            Service.GetMethod("RefreshConfigTimer_Elapsed", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null, null });
        }
    }

    public static class Repository
    {
        /// <summary>
        /// Goes four folders up from the test output folder. For example,
        /// &lt;root&gt;/tests/PrinterMonitor.Tests/bin/Debug gives &lt;root&gt;.
        /// </summary>
        public static string Root => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
    }

    /// <summary>
    /// 拷贝失败的一次更新：把 folder 里的 file 放进更新程序的下载目录，版本文件写成 2.0.0，
    /// 占着下载的文件（拷贝因此失败）运行更新程序，旧版本 1.0.0；返回下载的文件
    /// </summary>
    public static class FailingUpdate
    {
        public static string Run(string folder, string updaterFolder, string updaterExe, string file)
        {
            string download = Path.Combine(folder, updaterFolder, "downloadFile");
            Directory.CreateDirectory(download);
            string downloaded = Path.Combine(download, file);
            // The "downloaded" file is the program's own file, so only locking makes the copy
            // fail.
            File.Copy(Path.Combine(folder, file), downloaded);
            // Stores 2.0.0 as if the update had been recorded. The updater must replace it with
            // the encrypted old version it is given.
            DataFunction.WriteTextToFile(Path.Combine(folder, LocalConfigFileName.LatestVersion), "2.0.0");

            // FileShare.None keeps the updater from opening the download, so its copy fails while
            // this stream is open.
            using (new FileStream(downloaded, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // Runs the updater in this process with the download folder, the program folder
                // and the encrypted old version as its arguments.
                Assembly.LoadFrom(Path.Combine(folder, updaterFolder, updaterExe)).EntryPoint
                    .Invoke(null, new object[] { new[] { download, folder, CryptoHelper.Encrypt("1.0.0") } });
            }
            return downloaded;
        }
    }

    public class ServiceTests : IClassFixture<RunningService>
    {
        private readonly RunningService service;

        public ServiceTests(RunningService service)
        {
            this.service = service;
        }

        [Fact]
        public void Start_CleansOldLogs_AsksTheServerForTheCustomersTimerSettings_AndSetsTheTimersInMinutes()
        {
            var probe = service.Probe;

            // Each interval is the C001 minutes from time-config.json times 60000.
            Assert.Equal(2 * 60000, probe.Interval("_uploadCounterTimer"));
            Assert.Equal(3 * 60000, probe.Interval("_uploadExceptionTimer"));
            Assert.Equal(4 * 60000, probe.Interval("_uploadPowderTimer"));
            Assert.Equal(5 * 60000, probe.Interval("_uploadMachineMsgTimer"));
            Assert.Equal(6 * 60000, probe.Interval("_checkServiceTimer"));
            Assert.False(File.Exists(Path.Combine(service.Folder, "log", "old-log.txt")));
            Assert.True(File.Exists(Path.Combine(service.Folder, "log", "recent-log.txt")));
        }

        [Fact]
        public void TimerSettingsRefresh_FollowsTheServersSettingsEachTime()
        {
            string config = Path.Combine(service.StandIns.Server.DataDirectory, "time-config.json");
            string settings = File.ReadAllText(config);
            // Changes only the counter interval to 90 minutes. It is read before the settings are
            // restored and refreshed again, so later tests see 2 minutes.
            File.WriteAllText(config, settings.Replace("\"uploadCounterTime\":2", "\"uploadCounterTime\":90"));
            service.Probe.RefreshTimerSettings();
            double interval = service.Probe.Interval("_uploadCounterTimer");
            File.WriteAllText(config, settings);
            service.Probe.RefreshTimerSettings();

            Assert.Equal(90 * 60000, interval);
            Assert.Equal(2 * 60000, service.Probe.Interval("_uploadCounterTimer"));
        }

        [Fact]
        public void InitialUpload_FindsThePrinterInTheNeighbourTable_AndReportsItsCounters()
        {
            var server = service.StandIns.Server;

            // The service has to find the printer by MAC in the neighbour table before it can
            // report, which can take up to 60 seconds.
            Assert.True(RunningService.WaitFor(() => server.ReportsTo("/api/iot-counter").Any(r => (string)r["deviceGroupId"] == "M-S"), 60));
            var counter = server.ReportsTo("/api/iot-counter").First(r => (string)r["deviceGroupId"] == "M-S");
            Assert.Equal("C001", (string)counter["customerId"]);
            Assert.Equal(15000, (long)counter["blackWhiteCounter"]);
            Assert.Contains(server.ReportsTo("/api/iot-state"), r => (string)r["deviceGroupId"] == "M-S" && (string)r["kernelBrand"] == "RICOH");
        }

        [Fact]
        public void Update_ReplacesTheServiceFiles_AndRecordsTheNewVersion()
        {
            string readme = Path.Combine(service.Folder, "readme.txt");

            // The update replaces readme.txt with the package's 2.0.0, records the version and
            // then empties the download folder.
            Assert.True(RunningService.WaitFor(() => File.ReadAllText(readme) == "2.0.0", 90));
            Assert.Equal("2.0.0", CryptoHelper.Decrypt(File.ReadAllText(Path.Combine(service.Folder, LocalConfigFileName.LatestVersion))));
            Assert.True(RunningService.WaitFor(() => Directory.GetFiles(Path.Combine(service.Folder, "updateService", "downloadFile")).Length == 0, 30));
        }
    }

    public class ServiceUpdaterTests
    {
        [Fact]
        public void FailedCopy_KeepsTheDownload_AndWritesTheOldVersionBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), "service-" + Guid.NewGuid().ToString("N"));
            // Only a copy is used here and no service is started, so nothing else holds the files.
            StandIns.CopyDirectory(Path.Combine(Repository.Root, "PrinterMessageService", "bin", "Debug"), folder);

            string downloaded = FailingUpdate.Run(folder, "updateService", "UpdateService.exe", "PrinterMessageService.exe");

            // The failed copy keeps the download for another try.
            Assert.True(File.Exists(downloaded));
            Assert.Equal("1.0.0", CryptoHelper.Decrypt(File.ReadAllText(Path.Combine(folder, LocalConfigFileName.LatestVersion))));
        }
    }

    public class LocalMachineTests
    {
        [Fact]
        public void NeighbourTable_KnownMacKeepsItsEntryWithTheNewAddress_UnlistedMacGivesNoMachine()
        {
            ReadConfig.CustomCode = "C001";
            // The known machine starts with an IP address that the neighbour table will not
            // confirm.
            ReadConfig.machineConfigs = new List<MachineConfig>
            {
                new MachineConfig { Mac = "02-42-0A-D5-00-02", IpAddress = "10.9.9.9", Port = 161, Brand = "RICOH", MachineNo = "M-K" }
            };
            ReadConfig.MacMachineNumbers = new List<MacMachineNumber>
            {
                new MacMachineNumber { Mac = "02-42-0A-D5-00-02", MachineNumber = "M-K" },
                new MacMachineNumber { Mac = "02-42-0A-D5-00-99", MachineNumber = "M-Z" }
            };

            // The MAC found in the neighbour table keeps its entry and brand but takes the
            // printer's current address.
            ReadConfig.GetLocalMachineConfigs();

            var machine = Assert.Single(ReadConfig.machineConfigs);
            Assert.Equal(StandIns.PrinterIp, machine.IpAddress);
            Assert.Equal("RICOH", machine.Brand);

            ReadConfig.machineConfigs = new List<MachineConfig>();
            // Only 02-42-0A-D5-00-99 remains, which the table does not list, so no machine is
            // produced.
            ReadConfig.MacMachineNumbers.RemoveAt(0);
            ReadConfig.GetLocalMachineConfigs();

            Assert.Empty(ReadConfig.machineConfigs);
        }
    }
}
