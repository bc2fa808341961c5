// 替身：上报服务器（真服务器不可得）。HttpListener 只监听 127.0.0.1，端口取自命令行；
// 提供 UploadHttpData 调用的全部接口，数据来自 data 文件夹（每次请求重新读取），收到的上报全部保存并逐行写入 reports.log。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ReportServer
{
    public class Server : IDisposable
    {
        private static readonly string[] ReportPaths =
        {
            "/api/iot-counter", "/api/iot-state", "/api/iot-powder", "/api/iot-exception-log",
            "/seeyon/rest/dataReportResources/updateMachineInfo"
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, JObject> qrCodes = new Dictionary<string, JObject>();
        private readonly Dictionary<string, string> bindings = new Dictionary<string, string>();
        private readonly object sync = new object();

        /// <summary>
        /// 收到的上报：(接口路径, 正文)
        /// </summary>
        public List<KeyValuePair<string, JObject>> Reports { get; } = new List<KeyValuePair<string, JObject>>();
        public int Port { get; }
        public string DataDirectory { get; }
        public string LogPath { get; }

        public Server(int port, string dataDirectory)
        {
            Port = port;
            DataDirectory = dataDirectory;
            LogPath = Path.GetFullPath(Path.Combine(dataDirectory, "..", "reports.log"));
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            string dataDirectory = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            using (var server = new Server(int.Parse(args[0]), dataDirectory))
            {
                Console.WriteLine($"上报服务器替身：http://127.0.0.1:{server.Port}/ 数据：{dataDirectory} 日志：{server.LogPath}");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public List<JObject> ReportsTo(string path)
        {
            lock (sync)
            {
                return Reports.Where(r => r.Key == path).Select(r => r.Value).ToList();
            }
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            try
            {
                if (path.StartsWith("/files/"))
                {
                    string file = Path.Combine(DataDirectory, "files", Path.GetFileName(path));
                    if (!File.Exists(file))
                    {
                        Reply(context, 404, "文件不存在", null);
                        return;
                    }
                    byte[] bytes = File.ReadAllBytes(file);
                    context.Response.ContentType = "application/zip";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                    return;
                }
                Reply(context, 200, "", Route(context.Request.HttpMethod, path, body));
            }
            catch (BadInputException ex)
            {
                Reply(context, 500, ex.Message, null);
            }
        }

        private JToken Route(string method, string path, string body)
        {
            string[] parts = path.Trim('/').Split('/');
            string last = parts.Last();
            if (method == "POST" && ReportPaths.Contains(path))
            {
                JObject report = ParseObject(body);
                if (path.StartsWith("/api/") && string.IsNullOrEmpty((string)report["customerId"]))
                {
                    throw new BadInputException("缺少 customerId");
                }
                Record(path, report);
                return null;
            }
            switch (path)
            {
                case "/api/iot-numeric-code/list":
                    return Data("numeric-code.json");
                case "/api/iot-oid-config/list":
                    return Data("oid-config.json");
                case "/api/iot-configure/list":
                    return Data("configure.json");
                case "/api/qr-exe/createQr":
                    var qr = new JObject { ["uid"] = Guid.NewGuid().ToString("N"), ["isSecond"] = 0, ["status"] = "1" };
                    lock (sync)
                    {
                        qrCodes[(string)qr["uid"]] = qr;
                    }
                    return new JObject { ["uid"] = qr["uid"], ["isSecond"] = 0 };
                case "/api/qr-exe/bindDevice":
                    return Bind(body);
            }
            if (path.StartsWith("/api/iotTimeConfig/"))
            {
                return Data("time-config.json")[last] ?? throw new BadInputException("没有客户 " + last + " 的时间配置");
            }
            if (path.StartsWith("/api/iot-install-software/getLatestVersion/"))
            {
                JObject version = (JObject)(Data("versions.json")[last] ?? throw new BadInputException("没有类型 " + last + " 的版本"));
                version["installFile"]["url"] = $"http://127.0.0.1:{Port}/files/{version["installFile"]["file"]}";
                return version;
            }
            if (path.StartsWith("/api/qr-exe/pollingQuery/"))
            {
                lock (sync)
                {
                    if (!qrCodes.TryGetValue(last, out JObject qr))
                    {
                        throw new BadInputException("二维码不存在");
                    }
                    return new JObject { ["uid"] = qr["uid"], ["status"] = qr["status"], ["customerId"] = qr["customerId"] };
                }
            }
            if (path.StartsWith("/api/qr-exe/getDeviceList/"))
            {
                var devices = new JArray(Data("devices.json").Where(d => (string)d["customerId"] == last));
                lock (sync)
                {
                    foreach (JObject device in devices)
                    {
                        device["bindState"] = bindings.TryGetValue((string)device["macNumber"], out string customer) && customer == last ? "2" : "1";
                    }
                }
                return devices;
            }
            throw new BadInputException("接口不存在：" + method + " " + path);
        }

        /// <summary>
        /// 绑定设备：记录 macCode 属于 customerId
        /// </summary>
        private JToken Bind(string body)
        {
            JToken token = Parse(body);
            var items = token is JArray array ? array.Children<JObject>().ToList() : new List<JObject> { (JObject)token };
            foreach (JObject item in items)
            {
                if (string.IsNullOrEmpty((string)item["customerId"]) || string.IsNullOrEmpty((string)item["macCode"]))
                {
                    throw new BadInputException("缺少 customerId 或 macCode");
                }
            }
            foreach (JObject item in items)
            {
                lock (sync)
                {
                    bindings[(string)item["macCode"]] = (string)item["customerId"];
                }
                Record("/api/qr-exe/bindDevice", item);
            }
            return items.Count;
        }

        /// <summary>
        /// 保存收到的数据，并在日志里写一行
        /// </summary>
        private void Record(string path, JObject item)
        {
            lock (sync)
            {
                Reports.Add(new KeyValuePair<string, JObject>(path, item));
                File.AppendAllText(LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {path} {item.ToString(Formatting.None)}{Environment.NewLine}");
            }
        }

        private JToken Data(string name)
        {
            return JToken.Parse(File.ReadAllText(Path.Combine(DataDirectory, name), Encoding.UTF8));
        }

        private static JToken Parse(string body)
        {
            try
            {
                return JToken.Parse(body);
            }
            catch (JsonException)
            {
                throw new BadInputException("请求数据不是 JSON");
            }
        }

        private static JObject ParseObject(string body)
        {
            return Parse(body) as JObject ?? throw new BadInputException("请求数据不是 JSON 对象");
        }

        private static void Reply(HttpListenerContext context, int code, string message, JToken data)
        {
            var envelope = new JObject { ["code"] = code, ["message"] = message, ["data"] = data };
            byte[] bytes = Encoding.UTF8.GetBytes(envelope.ToString(Formatting.None));
            context.Response.StatusCode = code;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private class BadInputException : Exception
        {
            public BadInputException(string message) : base(message)
            {
            }
        }
    }
}
