/*
 * Checks at startup whether a newer version exists and shows the update window only then. Main
 * loads the server settings and the installed version, starts a background pipe listener, asks for
 * the latest version and returns early when the request fails, nothing is found, or the version
 * numbers match. The listener runs beside the UI and ends the process when any client on this
 * machine writes "Close" to the pipe.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows.Forms;
using CommonUtils;
using Newtonsoft.Json.Linq;
using PrinterMessageForm.installForm;

namespace PrinterMessageForm
{
    internal static class Program
    {
        private const string pipeName = "MyAppControlPipe";

        [STAThread]
        private static void Main()
        {
            // 读取服务器配置与当前版本
            ReadConfig.GetHttpConfig(AppDomain.CurrentDomain.BaseDirectory + LocalConfigFileName.HttpConfig);
            ReadConfig.GetLatestVersion(AppDomain.CurrentDomain.BaseDirectory + LocalConfigFileName.LatestVersion);
            // 监听关闭命令
            new Thread(ListenCloseCommand) { IsBackground = true }.Start();

            var latest = UploadHttpData.FindFormLatestVersion();
            if (!latest.IsOk)
            {
                LogHelper.WriteLog("检查更新失败:" + latest.Message);
                return;
            }
            if (latest.Value == null)
            {
                LogHelper.WriteLog("没有查询到版本，不更新");
                return;
            }
            // A missing "versionNumber" key yields null, so the update goes ahead unless the
            // stored version is null too.
            if (JObject.Parse(latest.Value.ToString())["versionNumber"]?.ToString() == ReadConfig.LatestVersion)
            {
                LogHelper.WriteLog("版本已是最新，不用更新");
                return;
            }

            Application.EnableVisualStyles();
            Application.Run(new UpdateProgressForm());
        }

        /// <summary>
        /// 收到 "Close" 时结束程序
        /// </summary>
        private static void ListenCloseCommand()
        {
            // Each pass serves one client and then builds a new server, so a line other than
            // "Close" is ignored and listening continues.
            while (true)
            {
                using (var pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.In))
                {
                    pipeServer.WaitForConnection();
                    using (var reader = new StreamReader(pipeServer))
                    {
                        if (reader.ReadLine() == "Close")
                        {
                            LogHelper.WriteLog("收到关闭命令，程序结束");
                            // Environment.Exit ends the whole process, UI thread included, not
                            // just this listener thread.
                            Environment.Exit(0);
                        }
                    }
                }
            }
        }
    }
}
