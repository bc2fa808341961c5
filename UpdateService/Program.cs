/*
 * Updates the PrinterMessageService Windows service in place, taking three arguments: args[0] is
 * the folder of new files, args[1] the install folder and args[2] a version text. Main stops the
 * service and copies args[0] over args[1] with CopyFiles. It then deletes the top-level files of
 * args[0]. If that throws, the version file in args[1] is overwritten with args[2]. The finally
 * block restarts the service either way.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using CommonUtils;


namespace UpdateService
{
    class Program
    {
        private const string ServiceName = "PrinterMessageService";
        static void Main(string[] args)
        {   
            try
            {
                // StopService swallows its own errors, so the update goes on even if the service
                // did not stop.
                StopService();
                System.Threading.Thread.Sleep(20000);
                // CopyFiles rethrows, so a failed copy skips the deletion below and leaves the
                // source files in place, while files already copied stay overwritten in args[1].
                CopyFiles(args[0],args[1]);
                LogHelper.WriteLog(args[0] + "    " + args[1]);
                // Directory.GetFiles is not recursive, so subfolders of args[0] and their contents
                // remain.
                string[] files = Directory.GetFiles(args[0]);
                foreach (string file in files)
                {
                    File.Delete(file);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                LogHelper.WriteLog("更新版本失败："+ex.Message);
                // 写入文件
                using (FileStream writeStream = new FileStream(args[1]+@"\"+LocalConfigFileName.LatestVersion,
                    FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    //清空文件数据
                    writeStream.Seek(0, SeekOrigin.Begin);
                    // Truncating after the seek makes args[2] replace the old text fully, with no
                    // trailing bytes left from a longer old version; FileMode.Open requires the
                    // file to exist already.
                    writeStream.SetLength(0);

                    //定义文件编码
                    Byte[] content = new UTF8Encoding(true).GetBytes(args[2]);
                    // GetBytes emits no byte-order mark even with UTF8Encoding(true), because only
                    // GetPreamble returns one, so the file holds just the UTF-8 bytes of args[2].
                    writeStream.Write(content, 0, content.Length);

                    //关闭流的链接
                    writeStream.Close();
                }
            }
            finally
            {
                // Runs after success and failure alike, so the service is asked to start again in
                // both cases after a 5-second pause.
                System.Threading.Thread.Sleep(5000);
                StartService();
            }
        }
        /// <summary>
        /// Acts only on Running and then waits for Stopped with no timeout; other states such as
        /// StopPending just print a message, and exceptions, for example for an unknown service
        /// name, are printed and swallowed.
        /// </summary>
        static void StopService()
        {
            try
            {
                using (ServiceController serviceController = new ServiceController(ServiceName))
                {
                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        serviceController.Stop();
                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
                        Console.WriteLine("服务已停止。");
                    }
                    else
                    {
                        Console.WriteLine("服务已经停止。");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("停止服务时发生错误：" + ex.Message);
            }
        }

        /// <summary>
        /// Starts the service from any state but Running and waits for Running with no timeout;
        /// errors are printed and swallowed, so Main ends normally even if the service did not
        /// start.
        /// </summary>
        static void StartService()
        {
            try
            {
                using (ServiceController serviceController = new ServiceController(ServiceName))
                {
                    if (serviceController.Status != ServiceControllerStatus.Running)
                    {
                        serviceController.Start();
                        serviceController.WaitForStatus(ServiceControllerStatus.Running);
                        Console.WriteLine("服务已启动。");
                    }
                    else
                    {
                        Console.WriteLine("服务已经在运行中。");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("启动服务时发生错误：" + ex.Message);
            }
        }

        /// <summary>
        /// Copies files with overwrite, then recreates each subfolder and recurses, so
        /// source\sub\b.dll lands at target\sub\b.dll; targetDirectory itself is not created here
        /// and must already exist.
        /// </summary>
        public static  void CopyFiles(string sourceDirectory, string targetDirectory)
        {
            try
            {
                Console.WriteLine("拷贝路径" + sourceDirectory);
                Console.WriteLine("目标路径" + targetDirectory);
                string[] files = Directory.GetFiles(sourceDirectory);
                foreach (var file in files)
                {
                    string fileName = Path.GetFileName(file);
                    // Each copied target is then opened with FileShare.None and closed at once; if
                    // another process holds it, the IOException aborts the whole copy through the
                    // rethrow below.
                    string targetFile = Path.Combine(targetDirectory, fileName);

                    // 拷贝文件到目标目录
                    File.Copy(file, targetFile, true);

                    // 检查文件是否仍然被占用
                    using (FileStream fileStream = File.Open(targetFile, FileMode.Open, FileAccess.ReadWrite,
                               FileShare.None))
                    {
                        // 文件没有被占用
                    }
                }

                // 遍历目录下的所有子目录
                string[] directories = Directory.GetDirectories(sourceDirectory);
                foreach (var directory in directories)
                {
                    string directoryName = Path.GetFileName(directory);
                    string targetSubdirectory = Path.Combine(targetDirectory, directoryName);
                    Directory.CreateDirectory(targetSubdirectory);

                    // 递归调用 CopyFiles 方法，拷贝子目录中的文件
                    CopyFiles(directory, targetSubdirectory);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("拷贝文件时发生错误：" + ex.Message);
                // Every recursion level prints and rethrows, so a failure in source\a\b is printed
                // three times before Main's catch sees it.
                throw;
            }
        }
    }
}
