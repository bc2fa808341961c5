// 替身：Windows 服务管理器（此处没有）。mono-service 让 BaseDirectory 缺少末尾分隔符，服务的路径因此出错，
// 所以这个宿主在 ApplicationBase 以分隔符结尾、配置文件为服务的 .exe.config 的 AppDomain 里创建服务，
// 调用 OnStart；回车或 SIGTERM 时调用 OnStop。
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;

namespace ServiceHost
{
    public class ServiceRunner : MarshalByRefObject
    {
        private ServiceBase service;

        public AppDomain Domain => AppDomain.CurrentDomain;

        /// <summary>
        /// 在新的 AppDomain 里准备运行 serviceExe
        /// </summary>
        public static ServiceRunner Create(string serviceExe)
        {
            serviceExe = Path.GetFullPath(serviceExe);
            var setup = new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(serviceExe) + Path.DirectorySeparatorChar,
                ConfigurationFile = serviceExe + ".config"
            };
            AppDomain domain = AppDomain.CreateDomain(Path.GetFileNameWithoutExtension(serviceExe), null, setup);
            var runner = (ServiceRunner)domain.CreateInstanceFromAndUnwrap(typeof(ServiceRunner).Assembly.Location, typeof(ServiceRunner).FullName);
            runner.Load(serviceExe);
            return runner;
        }

        private void Load(string serviceExe)
        {
            Type type = Assembly.LoadFrom(serviceExe).GetTypes().First(t => t.IsSubclassOf(typeof(ServiceBase)));
            service = (ServiceBase)Activator.CreateInstance(type);
        }

        public void Start()
        {
            // OnStart always gets an empty argument array here, while the Windows service manager
            // passes whatever start parameters were given for the service.
            Call("OnStart", new object[] { new string[0] });
        }

        public void Stop()
        {
            Call("OnStop", new object[0]);
        }

        private void Call(string name, object[] args)
        {
            typeof(ServiceBase).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// 用法：ServiceHost.exe PrinterMessageService.exe 的路径
        /// </summary>
        public static void Main(string[] args)
        {
            ServiceRunner runner = Create(args[0]);
            runner.Start();
            Console.WriteLine("服务已启动，回车或 SIGTERM 停止");
            var stop = new ManualResetEvent(false);
            new Thread(() =>
            {
                UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGTERM), new UnixSignal(Signum.SIGINT) });
                stop.Set();
            }) { IsBackground = true }.Start();
            new Thread(() =>
            {
                if (Console.ReadLine() != null)
                {
                    stop.Set();
                }
            }) { IsBackground = true }.Start();
            stop.WaitOne();
            runner.Stop();
            Console.WriteLine("服务已停止");
            Environment.Exit(0);
        }
    }
}
