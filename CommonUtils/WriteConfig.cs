/*
 * Loads the machine list from an encrypted JSON file. The file text is decrypted with CryptoHelper
 * and deserialized into the static machineConfigs list. Each call replaces that list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CommonUtils
{
    /// <summary>
    /// 写入配置信息
    /// </summary>
    public class WriteConfig
    {
        public static List<MachineConfig> machineConfigs { get; set; }
        /// <summary>
        /// 读取配置信息
        /// </summary>
        public static void ReadMachineConfigs(string filePath)
        {
            string resultJson = "";
            // OpenOrCreate creates the file if it is missing. FileShare.ReadWrite lets other
            // processes keep the file open while it is read.
            using (FileStream jsonFile = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                using (StreamReader streamReader = new StreamReader(jsonFile, System.Text.Encoding.UTF8))
                {
                    resultJson = streamReader.ReadToEnd();
                }
            }

            // The stored text is encrypted, so it must be decrypted before Json.NET can parse it.
            var decryptedJson = CryptoHelper.Decrypt(resultJson);
            //把设备信息写入MachineConfigs对象
            machineConfigs = JsonConvert.DeserializeObject<List<MachineConfig>>(decryptedJson);
        }
    }
}
