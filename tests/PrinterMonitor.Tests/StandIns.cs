/*
 * Starts an in-process report server over a private temporary copy of the test output's data
 * folder, then points the static upload client at that server's loopback URL and sets a custom
 * code; disposing the fixture disposes the server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CommonUtils;
using ReportServer;

namespace PrinterMonitor.Tests
{
    /// <summary>
    /// 测试用：在本进程启动上报服务器替身（数据复制到临时目录），UploadHttpData 指向它
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        public const string PrinterIp = "10.213.0.2";
        public const string PrinterMac = "02:42:0a:d5:00:02";

        public Server Server { get; }

        public StandIns()
        {
            // A fresh GUID folder per instance keeps each fixture's server writing to its own
            // copy, never to the shipped data.
            string data = Path.Combine(Path.GetTempPath(), "report-server-" + Guid.NewGuid().ToString("N"), "data");
            CopyDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"), data);
            Server = new Server(FreePort(), data);
            // Must follow the Server assignment, since Url reads Server.Port.
            UploadHttpData._ip = Url;
            ReadConfig.CustomCode = "C001";
        }

        public string Url => "http://127.0.0.1:" + Server.Port;

        public static int FreePort()
        {
            // Port 0 makes the OS assign a free port, which is read back and released.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static void CopyDirectory(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                // Existing target files are overwritten; recursion below copies nested folders the
                // same way.
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
            foreach (string directory in Directory.GetDirectories(source))
            {
                CopyDirectory(directory, Path.Combine(target, Path.GetFileName(directory)));
            }
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
