/*
 * Runs a self-update when the form loads, on a background task so the window stays responsive. The
 * task looks up the latest installer version, downloads its zip and unpacks it, saves the new
 * version number, and then starts the updater. Each step reports its text and percent through
 * UpdateProgress, which moves the change onto the UI thread. Any failure logs or shows a message
 * and closes the form through Invoke. A separate static helper reads a Windows service's
 * executable path from the registry.
 */
using CommonUtils;
using DevExpress.XtraEditors;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PrinterMessageForm.installForm
{
    public partial class UpdateProgressForm : BaseForm
    {
        public UpdateProgressForm()
        {
            InitializeComponent();
            this.Text = "开始更新...";
            SetPopupForm();
            // With the control box hidden and a fixed border, the user cannot close or resize the
            // window while the update is running.
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
        }

        private void CheckService()
        {
            // The version is encrypted here, before it is overwritten further down, so the updater
            // is given the version that was installed before this update.
            var encryptVersionCode = CryptoHelper.Encrypt(ReadConfig.LatestVersion);

            UpdateProgress("检查本地文件...", 10);
            //1.查询最新的更新文件
            var execute = UploadHttpData.FindFormLatestVersion();

            // The zip is always saved to the same path, and it is unpacked into the folder that
            // holds it.
            string targetPath = AppDomain.CurrentDomain.BaseDirectory + "updateInstallForm\\downloadFile\\file.zip";
            JObject jsonData = null;
            UpdateProgress("查询最新文件...", 30);
            if (execute.IsOk)
            {
                jsonData = JObject.Parse(execute.Value.ToString());

                //下载文件到本地磁盘
                UpdateProgress("下载文件...", 50);
                // The installFile value is parsed as its own JSON object, and its url field is
                // where the zip is downloaded from.
                JObject formFileJson = JObject.Parse(jsonData["installFile"].ToString());

                var download = UploadHttpData.DownloadLatestFile(formFileJson["url"].ToString(), targetPath);
                if (!download.IsOk)
                {
                    XtraMessageBox.Show("下载文件失效，更新失败，请稍后再试");
                    // CheckService runs on a thread-pool thread, so Close has to be marshalled to
                    // the UI thread with Invoke.
                    this.Invoke(new Action(() => this.Close()));

                    return;
                }
            }
            else
            {
                //日志记录
                LogHelper.WriteLog(execute.Message);
                XtraMessageBox.Show("下载文件失效，更新失败，请稍后再试");
                this.Invoke(new Action(() => this.Close()));
                return;
            }
            LogHelper.WriteLog("文件开始解压");
            UpdateProgress("文件开始解压...", 70);
            //解压文件
            try
            {
                DataFunction.UnZip(targetPath, AppDomain.CurrentDomain.BaseDirectory + "updateInstallForm\\downloadFile");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("文件解压失败：" + ex.Message);
                XtraMessageBox.Show("文件解压失败，更新失败，请稍后再试");
                this.Invoke(new Action(() => this.Close()));
                return;
            }
            LogHelper.WriteLog("写入新版本");

            //刷新最新版本号
            UpdateProgress("写入新版本...", 80);

            //写入新版
            ReadConfig.LatestVersion = jsonData?["versionNumber"].ToString();
            // Saves the new version to a file under the base directory, so the version that was
            // read in memory and the one on disk stay the same.
            DataFunction.WriteTextToFile(AppDomain.CurrentDomain.BaseDirectory + LocalConfigFileName.LatestVersion, ReadConfig.LatestVersion);
            LogHelper.WriteLog("新版本号：" + ReadConfig.LatestVersion);


            UpdateProgress("更新完成...", 100);

            // The updater starts only after progress reaches 100, and the form is closed here only
            // if it fails to start.
            var result = DataFunction.UpdateInstallForm(encryptVersionCode);
            if (!result.IsOk)
            {
                LogHelper.WriteLog("更新服务失败:" + result.Message);
                XtraMessageBox.Show("启动更新程序失败，更新失败，请稍后再试");
                this.Invoke(new Action(() => this.Close()));
            }
        }

        protected override bool NeedConfirmation()
        {
            return false;
        }

        public static string GetServiceInstallPath(string serviceName)
        {
            try
            {
                // 使用服务名创建注册表路径
                string servicePath = @"SYSTEM\CurrentControlSet\Services\" + serviceName;

                // 打开注册表项
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(servicePath))
                {
                    if (key != null)
                    {
                        // 从注册表项中获取路径信息
                        object imagePath = key.GetValue("ImagePath");
                        if (imagePath != null)
                        {
                            // 去掉可能存在的双引号
                            string cleanPath = imagePath.ToString().Trim('"');
                            return cleanPath;
                        }
                    }
                }

                // 如果没有找到路径信息，则返回null
                return null;
            }
            catch (Exception ex)
            {
                // Any registry error is written to the console and turned into null, the same
                // result as a missing key or value.
                Console.WriteLine("Error: " + ex.Message);
                return null;
            }

        }

        /// <summary>
        /// 更新安装进度和文本的方法
        /// </summary>
        private void UpdateProgress(string text, int progress)
        {
            if (this.InvokeRequired)
            {
                // BeginInvoke does not wait, so the worker goes on with the next step while the UI
                // updates.
                this.BeginInvoke(new Action(() =>
                {
                    this.Text = text;
                    this.progressBarControl1.EditValue = progress;
                }));
            }
            else
            {
                this.Text = text;
                this.progressBarControl1.EditValue = progress;
            }
        }

        private async void UpdateProgressForm_Load(object sender, EventArgs e)
        {
            // The handler is async void because it is an event handler, and the update work runs
            // through Task.Run, off the UI thread.
            await Task.Run(() => CheckService());
        }
    }
}
