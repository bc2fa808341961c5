/*
 * Updates an installed program in place from a newer copy. Main takes the source folder as args[0]
 * and the install folder as args[1], sends "Close" over the same local pipe the running program
 * listens on, waits five seconds, then copies the source tree over the install folder. If closing
 * or copying throws, the version file in the install folder is overwritten with args[2]. Whether
 * or not the copy worked, it then waits one second and starts PrinterMessageForm.exe from the
 * install folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using CommonUtils;

namespace UpdateInstallForm
{
    class Program
    {
        private const string pipeName = "MyAppControlPipe";
        /// <summary>
        /// Both placeholder paths are replaced from the arguments at the start of Main before
        /// anything reads them.
        /// </summary>
        static string tempExePath= "临时保存最新exe的目录";
        static string originalExePath = "原始主程序的目录";
        static void Main(string[] args)
        {
            // With fewer than two arguments this throws before the try block, so neither the copy
            // nor the restart happens.
            tempExePath = args[0];
            originalExePath = args[1];
            LogHelper.WriteLog("进入主程序：参数1:" + args[0]+"\n参数2:"+args[1]);
            try
            {
                // 关闭原始主程序
                CloseOriginalApp();
                // 替换原始主程序文件
                ReplaceOriginalExe();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                LogHelper.WriteLog("更新版本失败：" + ex.Message);
                LogHelper.TryCatchLog(ex);
                //解压失败需要修改LatestVersion.txt内容
                using (FileStream fs = new FileStream(args[1] + "\\" + LocalConfigFileName.LatestVersion, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    // Truncating to zero before writing keeps no tail of a longer old value;
                    // writing "abc" over "abcdef" leaves exactly "abc".
                    fs.Seek(0, SeekOrigin.Begin);  // 设置位置在文件开头
                    fs.SetLength(0);  // 设置文件长度为0  清空文本文件
                    byte[] content = new UTF8Encoding(true).GetBytes(args[2]); // 文件的内容转换成字符数组
                    fs.Write(content, 0, content.Length);  // 向文件写入字节序列
                    fs.Close();  // 关闭文件
                }
            }

            finally
            {
                // This runs after success and after the catch, so the program is restarted even
                // when the update failed; if the catch itself throws, the restart still happens
                // before the exception leaves Main.
                Thread.Sleep(1000);
                StartUpdatedApp();
            }
        }

        static void CloseOriginalApp()
        {
            // 通知原始主程序关闭
            SendCloseCommand();
            // 等待一段时间，确保进程结束
            Thread.Sleep(5000);
        }

        static void ReplaceOriginalExe()
        {
            //拷贝所有文件及文件夹
            CopyFiles(tempExePath, originalExePath);
        }

        static void StartUpdatedApp()
        {
            // 启动升级后的主程序
            Process.Start(Path.Combine(originalExePath, "PrinterMessageForm.exe"));
        }

        static void SendCloseCommand()
        {
            try
            {
                LogHelper.WriteLog("开始关闭主程序");
                using (NamedPipeClientStream pipeStream = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    // A failed connect is only logged, so the caller still sleeps and goes on to
                    // copy.
                    pipeStream.Connect(1000);
                    using (StreamWriter writer = new StreamWriter(pipeStream))
                    {
                        writer.WriteLine("Close");
                        writer.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("关闭原始主程序失败：" + ex.Message);
                LogHelper.WriteLog("关闭原始主程序失败：" + ex.Message);
            }
        
       }
        /// <summary>
        /// Copies the files first, then recurses into each subfolder; existing targets are
        /// overwritten and files found only in the target stay. A failure is printed at every level
        /// it passes through, so an error two folders deep prints three times before reaching
        /// Main's catch.
        /// </summary>
        public  static void CopyFiles(string sourceDirectory, string targetDirectory)
        {
            try
            {
                Console.WriteLine("拷贝路径" + sourceDirectory);
                Console.WriteLine("目标路径" + targetDirectory);
                // 确保目标文件夹存在
                Directory.CreateDirectory(targetDirectory);
                // 获取主程序目录中所有文件的路径
                string[] files = Directory.GetFiles(sourceDirectory);
                foreach (string sourcePath in files)
                {
                    // 获取文件名
                    string fileName = Path.GetFileName(sourcePath);
                
                    // 构造目标路径（包括文件名）
                    string targetPath = Path.Combine(targetDirectory, fileName);
                
                    // 对每个文件进行复制
                    File.Copy(sourcePath, targetPath, true);
                
                    // 打开已复制文件以进行写入操作
                    using (FileStream copiedFileStream = File.Open(targetPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        // 确保文件被关闭
                    }
                }

                // 获取所有子文件夹的路径
                string[] subdirectories = Directory.GetDirectories(sourceDirectory);

                // 递归调用以处理每个子文件夹
                foreach (string sourceSubdirectory in subdirectories)
                {
                    // 获取子文件夹名
                    string subdirectoryName = Path.GetFileName(sourceSubdirectory);
                
                    // 构造目标子文件夹路径
                    string targetSubdirectory = Path.Combine(targetDirectory, subdirectoryName);
                
                    // 递归复制子文件夹中的文件
                    CopyFiles(sourceSubdirectory, targetSubdirectory);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("拷贝文件时发生错误：" + e.Message);
                throw;
            }
        }



    }
}
