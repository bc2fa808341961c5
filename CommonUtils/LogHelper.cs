using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;

namespace CommonUtils
{
    public static class LogHelper
    {
        /// <summary>
        /// This list only grows, and only after a successful upload; entries are matched by
        /// exceptionDescribe alone.
        /// </summary>
        static List<ExceptionLog> exceptionLogs = new List<ExceptionLog>();
        /// <summary>
        /// Read once by the static initializer, so a change to the setting takes effect only after
        /// a restart.
        /// </summary>
        static int isDebug = DataFunction.ConvertToInt(ConfigurationSettings.AppSettings["isdebug"]);//用于控制是否将日志输出到本地，1 ：输出，非1：不输出

        public static void WriteLog(string str,bool isUpload=false,MachineConfig machineConfig=null)
        {
            if(isDebug==1)
            {
                // One file per calendar day, named by the yyyy-MM-dd pattern followed directly by
                // log.txt.
                string logPath = AppDomain.CurrentDomain.BaseDirectory + "//log//" + DateTime.Now.ToString("yyyy-MM-dd") + "log.txt";
                if (!File.Exists(logPath))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logPath));
                    var fs = File.Create(logPath);
                    fs.Close();
                }

                using (FileStream fsout = new FileStream(logPath, FileMode.Append))
                {
                    using (StreamWriter sw = new StreamWriter(fsout))
                    {
                        sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+" "+ str);
                    }
                }
            }

            if(isUpload)
            {
                // Without a customer code or a machine, nothing is uploaded or remembered, while
                // local logging above has already happened.
                if (string.IsNullOrEmpty(ReadConfig.CustomCode)|| machineConfig==null)
                {                 
                    return;
                }

                // This is an exact text match, so the same message from a different machine is
                // still skipped.
                if (!exceptionLogs.Select(c=>c.exceptionDescribe).Contains(str))
                {
                    var exceptionLog = new ExceptionLog
                    {
                        brand = machineConfig?.Brand,
                        customerId = ReadConfig.CustomCode,
                        exceptionDescribe = str,
                        ipAddress = machineConfig?.IpAddress,
                        mode = machineConfig?.Mode,
                        port = machineConfig?.Port.ToString(),
                        report_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                    };
                    //提交接口
                    var result = UploadHttpData.AddLogReport(exceptionLog);
                    // On failure the text is not remembered, so the next identical call tries
                    // again; the failure is logged without upload, which stops the recursion.
                    if (!result.IsOk)
                    {
                        WriteLog("上传异常日志失败:" + result.Message);
                    }
                    else
                    {
                        exceptionLogs.Add(exceptionLog);
                    }
                }
            }                        
        }        
        public static void TryCatchLog(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("\r\n****************************异常文本****************************");
            sb.AppendLine("\r\n【出现时间】：" + DateTime.Now.ToString());
            if (ex != null)
            {
                ex=BuildErrorMessage(ex);
                sb.Append("\r\n【异常类型】：" + ex.ToString());
                sb.Append("\r\n【异常信息】：" + ex.Message);
                sb.Append("\r\n【错误源】：" + ex.Source);
                sb.Append("\r\n【堆栈信息】：" + ex.StackTrace);
            }
            WriteLog(":" + sb);
        }
        /// <summary>
        /// Follows InnerException to the end: A wrapping B wrapping C returns C, and the outer
        /// messages are dropped.
        /// </summary>
        private static Exception BuildErrorMessage(Exception ex)
        {
           
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex;
        }
    }
}
