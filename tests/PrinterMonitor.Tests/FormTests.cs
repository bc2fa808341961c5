/*
 * Runs the desktop program end to end as a separate mono process from a fresh temp copy of its
 * build. The fixture's HTTP server offers a version through versions.json, and the tests judge the
 * outcome from the copy's log files, readme.txt and encrypted version file. Other tests run
 * UpdateProgressForm and BaseForm inside the test process and read the named pipe
 * MyAppControlPipe, which these forms write Close to. One test drives the form updater with a
 * locked file to check rollback.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CommonUtils;
using PrinterMessageForm.installForm;
using Xunit;

namespace PrinterMonitor.Tests
{
    /// <summary>
    /// 测试运行器给的 BaseDirectory 没有末尾分隔符：把窗口图标放到 BaseDirectory + "img" 下，窗口才能加载它
    /// </summary>
    public static class Icons
    {
        public static void Place()
        {
            // The path is plain concatenation, matching the BaseDirectory + "img" location the
            // forms use. The icon is copied only when it is absent, so repeated calls are cheap.
            string target = AppDomain.CurrentDomain.BaseDirectory + "img\\logo.ico";
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "img");
            if (!File.Exists(target))
            {
                File.Copy(Path.Combine(Repository.Root, "PrinterMessageForm", "img", "logo.ico"), target);
            }
        }
    }

    /// <summary>
    /// 桌面程序：临时目录里的副本（Xvfb 下运行），服务器替身给出桌面程序的版本
    /// </summary>
    public class FormTests : IClassFixture<StandIns>
    {
        private readonly StandIns standIns;
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own copy of the
        /// program.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "form-" + Guid.NewGuid().ToString("N"));

        public FormTests(StandIns standIns)
        {
            this.standIns = standIns;
            // Points the in-process client at the fixture server for the tests that run forms
            // inside this process.
            UploadHttpData._ip = standIns.Url;
            StandIns.CopyDirectory(Path.Combine(Repository.Root, "PrinterMessageForm", "bin", "Debug"), folder);
            // readme.txt marks the installed version, and an update replaces it, so tests read it
            // back.
            File.WriteAllText(Path.Combine(folder, "readme.txt"), "1.0.0");
            DataFunction.WriteTextToFile(Path.Combine(folder, LocalConfigFileName.HttpConfig), "{\"ip\":\"" + standIns.Url + "\"}");
            // The local version is 1.0.0, so an offered 2.0.0 triggers an update and an offered
            // 1.0.0 does not.
            DataFunction.WriteTextToFile(Path.Combine(folder, LocalConfigFileName.LatestVersion), "1.0.0");
        }

        private void OfferFormVersion(string version, string file)
        {
            // Writes one entry keyed "1" with the version number and a file name that the server
            // serves from its files folder.
            File.WriteAllText(Path.Combine(standIns.Server.DataDirectory, "versions.json"),
                "{\"1\":{\"versionNumber\":\"" + version + "\",\"installFile\":{\"file\":\"" + file + "\"}}}");
        }

        private Process StartForm()
        {
            // The path is quoted because the temp path may contain spaces.
            return Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "PrinterMessageForm.exe") + "\"") { UseShellExecute = false });
        }

        /// <summary>
        /// Joins every log file in the copy and rereads them on each access, so WaitFor polling
        /// sees lines written later.
        /// </summary>
        private string Log => string.Concat(Directory.GetFiles(Path.Combine(folder, "log")).Select(File.ReadAllText));

        [Fact]
        public void OlderLocalVersion_UpdatesEndToEnd_AndTheRestartedProgramFindsItselfUpToDate()
        {
            // The archive holds only readme.txt with 2.0.0, so a finished update turns the copy's
            // readme from 1.0.0 into 2.0.0.
            using (var zip = ZipFile.Open(Path.Combine(standIns.Server.DataDirectory, "files", "form-2.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("readme.txt").Open()))
            {
                writer.Write("2.0.0");
            }
            OfferFormVersion("2.0.0", "form-2.zip");

            Process form = StartForm();

            // The first process ends after starting the update. The restarted program then logs
            // that it is up to date, which is why the test waits on the log.
            Assert.True(form.WaitForExit(30000));
            Assert.True(RunningService.WaitFor(() => Log.Contains("版本已是最新，不用更新"), 30));
            Assert.Contains("收到关闭命令，程序结束", Log);
            Assert.Equal("2.0.0", File.ReadAllText(Path.Combine(folder, "readme.txt")));
            Assert.Equal("2.0.0", CryptoHelper.Decrypt(File.ReadAllText(Path.Combine(folder, LocalConfigFileName.LatestVersion))));
        }

        [Fact]
        public void SameVersion_EndsWithoutAWindow()
        {
            OfferFormVersion("1.0.0", "form.zip");

            Process form = StartForm();

            Assert.True(form.WaitForExit(20000));
            Assert.Contains("版本已是最新，不用更新", Log);
            Assert.DoesNotContain("检查更新失败", Log);
            // No download may be left behind: the folder is either absent or empty.
            Assert.False(Directory.Exists(Path.Combine(folder, "updateInstallForm", "downloadFile")) &&
                         Directory.GetFiles(Path.Combine(folder, "updateInstallForm", "downloadFile")).Any());
        }

        [Fact]
        public void UnreachableServer_LogsTheFailedCheckNotUpToDate()
        {
            // Binding to port 0 gets a free port, and stopping the listener leaves nothing
            // listening on it, so connections are refused.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            DataFunction.WriteTextToFile(Path.Combine(folder, LocalConfigFileName.HttpConfig), "{\"ip\":\"http://127.0.0.1:" + port + "\"}");

            Process form = StartForm();

            Assert.True(form.WaitForExit(20000));
            Assert.Contains("检查更新失败:", Log);
            Assert.DoesNotContain("版本已是最新", Log);
        }

        [Theory]
        [InlineData("missing.zip", "下载文件失效")]
        [InlineData("broken.zip", "解压失败")]
        public void FailedDownloadOrUnzip_SaysSoClosesTheWindowAndRecordsNothing(string file, string text)
        {
            // broken.zip is plain text, so unzipping fails. missing.zip is never written, so the
            // download fails.
            File.WriteAllText(Path.Combine(standIns.Server.DataDirectory, "files", "broken.zip"), "不是压缩文件");
            OfferFormVersion("3.0.0", file);
            Icons.Place();
            // Sets the in-process version so the test can check that a failed update leaves it at
            // 1.0.0.
            ReadConfig.LatestVersion = "1.0.0";
            string versionFile = AppDomain.CurrentDomain.BaseDirectory + LocalConfigFileName.LatestVersion;
            // The pipe server is created before the window opens, so the form's Close message
            // finds a listener.
            Task<string> pipe = ReadPipe();
            string message = null;

            // WinForms needs an STA thread running its own message loop, while the test thread
            // waits and inspects.
            var ui = new Thread(() => Application.Run(new UpdateProgressForm()));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // The first visible window that is not the progress form is the message box raised by
            // the failure.
            Assert.True(RunningService.WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f.Visible && !(f is UpdateProgressForm)), 30));
            Form box = Application.OpenForms.Cast<Form>().First(f => f.Visible && !(f is UpdateProgressForm));
            // Invoke runs the field reads and Close on the UI thread that owns the box.
            box.Invoke(new Action(() =>
            {
                // 提示框自己画出文字：从它的字符串字段里取
                message = string.Join("|", box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
                box.Close();
            }));

            // Closing the box ends the progress form, so Application.Run returns and the thread
            // finishes.
            Assert.True(ui.Join(30000));
            Assert.Contains(text, message);
            // Result blocks until the form has written its line to the pipe.
            Assert.Equal("Close", pipe.Result);
            Assert.Equal("1.0.0", ReadConfig.LatestVersion);
            Assert.False(File.Exists(versionFile));
        }

        [Fact]
        public void ClosingABaseFormWithoutConfirmation_SendsCloseOnThePipe()
        {
            Task<string> pipe = ReadPipe();

            using (var window = new PlainWindow())
            {
                window.Show();
                window.Close();
            }

            Assert.Equal("Close", pipe.Result);

            // 管道上没有监听者：窗口照样关闭
            var closing = new Thread(() =>
            {
                using (var window = new PlainWindow())
                {
                    window.Show();
                    window.Close();
                }
            }) { IsBackground = true };
            // A background thread with a 15-second join makes a hang on the absent pipe fail the
            // test instead of blocking the whole run.
            closing.Start();
            Assert.True(closing.Join(15000));
        }

        [Fact]
        public void UpdaterCopyFails_WritesTheOldVersionBack_AndRestartsTheProgram()
        {
            OfferFormVersion("1.0.0", "form.zip");

            // Locks the program's own CommonUtils.dll in the form updater's download folder so its
            // copy fails.
            FailingUpdate.Run(folder, "updateInstallForm", "UpdateInstallForm.exe", "CommonUtils.dll");

            // The updater wrote back the encrypted 1.0.0 it was given, replacing the 2.0.0 that
            // FailingUpdate had stored.
            Assert.Equal("1.0.0", CryptoHelper.Decrypt(File.ReadAllText(Path.Combine(folder, LocalConfigFileName.LatestVersion))));
            Assert.True(RunningService.WaitFor(() => Log.Contains("版本已是最新，不用更新"), 30));
        }

        private static Task<string> ReadPipe()
        {
            // The server is created synchronously, before Task.Run, so it exists as soon as this
            // returns. Only the first line is read.
            var server = new NamedPipeServerStream("MyAppControlPipe", PipeDirection.In);
            return Task.Run(() =>
            {
                using (server)
                {
                    server.WaitForConnection();
                    return new StreamReader(server).ReadLine();
                }
            });
        }

        private class PlainWindow : PrinterMessageForm.BaseForm
        {
            /// <summary>
            /// Returning false lets Close go through without a confirmation dialog.
            /// </summary>
            protected override bool NeedConfirmation()
            {
                return false;
            }
        }
    }
}
