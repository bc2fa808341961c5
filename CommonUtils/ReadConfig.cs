/*
 * Holds the process-wide configuration in static fields. Local files are decrypted by ReadFile and
 * parsed with Newtonsoft.Json. Server lists come through UploadHttpData and replace the current
 * value only when the call succeeds. GetHttpConfig has to run before any server fetch, since
 * UploadHttpData builds its URLs from the address it sets. GetCustomCode and
 * GetMacMachineNumConfig have to run before GetLocalMachineConfigs, which copies CustomCode into
 * new machines and matches MACs against MacMachineNumbers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CommonUtils
{
    /// <summary>
    /// 读取配置：本地加密配置文件与服务器下发的配置
    /// </summary>
    public static class ReadConfig
    {
        public static string CustomCode;
        public static string LatestVersion;
        public static CustomTime CustomTime;
        public static PrinterOidConfigs printerOidConfigs = new PrinterOidConfigs();
        public static List<MateValueConfig> MateValueConfigs;
        public static List<FindNumData> FindNumDatas;
        public static List<SendFaultCode> hasSendFaultCodes;
        public static List<MachineConfig> machineConfigs = new List<MachineConfig>();
        public static List<MacMachineNumber> MacMachineNumbers;

        #region 本地配置文件
        /// <summary>
        /// 读取并解密文件，文件不存在返回 null
        /// </summary>
        private static string ReadFile(string path)
        {
            // A missing file gives null and a blank one gives "" from Decrypt; content that is not
            // valid encrypted Base64 throws to the caller.
            return File.Exists(path) ? CryptoHelper.Decrypt(File.ReadAllText(path)) : null;
        }

        public static void GetCustomCode(string path)
        {
            CustomCode = ReadFile(path)?.Trim();
        }

        public static void GetLatestVersion(string path)
        {
            LatestVersion = ReadFile(path)?.Trim();
        }

        public static void GetHttpConfig(string path)
        {
            string text = ReadFile(path);
            // A missing or empty file leaves the UploadHttpData fields unchanged, while keys
            // absent from the JSON set them to null.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            JObject config = JObject.Parse(text);
            UploadHttpData._ip = config["ip"]?.ToString();
            UploadHttpData._user = config["user"]?.ToString();
            UploadHttpData._password = config["password"]?.ToString();
        }

        public static void GetMacMachineNumConfig(string path)
        {
            // A missing file parses as an empty string; the ?? fallback keeps the list non-null
            // whenever deserialization yields null.
            MacMachineNumbers = JsonConvert.DeserializeObject<List<MacMachineNumber>>(ReadFile(path) ?? "") ?? new List<MacMachineNumber>();
        }

        public static void ReadMachineConfigs(string path)
        {
            WriteConfig.ReadMachineConfigs(path);
            // Takes the list that WriteConfig loaded, using the same instance and not a copy, and
            // an empty list when that is null.
            machineConfigs = WriteConfig.machineConfigs ?? new List<MachineConfig>();
        }

        public static void ReadOidConfigs(string path)
        {
            printerOidConfigs = JsonConvert.DeserializeObject<PrinterOidConfigs>(ReadFile(path) ?? "") ?? new PrinterOidConfigs();
        }

        public static void GetMateValueConfigs(string path)
        {
            // This loader has no fallback, so MateValueConfigs may stay null; IsMateValue treats
            // null as no match.
            MateValueConfigs = JsonConvert.DeserializeObject<List<MateValueConfig>>(ReadFile(path) ?? "");
        }
        #endregion

        #region 服务器配置（调用失败时保留原值）
        private static T GetServerData<T>(ExecuteResult result, T oldValue)
        {
            // A failed call or one without data keeps oldValue. Otherwise Value, the JToken stored
            // by UploadHttpData.GetReturnData, is turned back into JSON text and deserialized, and
            // a shape mismatch throws.
            if (!result.IsOk || result.Value == null)
            {
                return oldValue;
            }
            return JsonConvert.DeserializeObject<T>(result.Value.ToString());
        }

        public static void GetOidData()
        {
            printerOidConfigs = GetServerData(UploadHttpData.FindOidData(), printerOidConfigs);
        }

        public static void GetValueConfig()
        {
            MateValueConfigs = GetServerData(UploadHttpData.FindValueConfig(), MateValueConfigs);
        }

        public static void GetFindNumDatas()
        {
            FindNumDatas = GetServerData(UploadHttpData.GetFindNumData(), FindNumDatas);
        }

        public static void FindCustomConfig(string customCode)
        {
            CustomTime = GetServerData(UploadHttpData.FindCustomConfig(customCode), CustomTime);
        }
        #endregion

        /// <summary>
        /// 从本机 ARP 表（arp -a）找出 Mac 配置中的机器；已有的 Mac 只更新 IP
        /// </summary>
        public static void GetLocalMachineConfigs()
        {
            // Runs "arp -a" and reads the whole output before WaitForExit, so the child process
            // cannot block on a full output pipe.
            var process = Process.Start(new ProcessStartInfo("arp", "-a")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            });
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            // Captures an IPv4 address and a MAC of six hex pairs separated by '-' or ':', so both
            // "ip mac" rows and "(ip) at mac" rows match.
            var pattern = new Regex(@"(\d{1,3}(?:\.\d{1,3}){3})\)?\s+(?:at\s+)?([0-9A-Fa-f]{2}(?:[-:][0-9A-Fa-f]{2}){5})");
            foreach (Match match in pattern.Matches(output))
            {
                string ip = match.Groups[1].Value;
                string mac = NormalizeMac(match.Groups[2].Value);
                // Only MACs listed in MacMachineNumbers count, and a null list skips every row. A
                // MAC already in machineConfigs only has its IP refreshed, so repeated calls add
                // no duplicates.
                MacMachineNumber macMachine = MacMachineNumbers?.Find(c => NormalizeMac(c.Mac) == mac);
                if (macMachine == null)
                {
                    continue;
                }
                MachineConfig machine = machineConfigs.Find(c => NormalizeMac(c.Mac) == mac);
                if (machine != null)
                {
                    machine.IpAddress = ip;
                    continue;
                }
                // New machines get SNMP port 161 and CustomCode as it stands at this moment.
                machineConfigs.Add(new MachineConfig
                {
                    IpAddress = ip,
                    Port = 161,
                    Mac = macMachine.Mac,
                    MachineNo = macMachine.MachineNumber,
                    CustomerId = CustomCode
                });
                LogHelper.WriteLog("查询到本地机器：" + macMachine.MachineNumber + " 机器ip:" + ip);
            }
        }

        private static string NormalizeMac(string mac)
        {
            // Removes '-' and ':' and upper-cases the rest, so "aa-bb-…" and "AA:BB:…" compare
            // equal; null becomes "".
            return (mac ?? "").Replace("-", "").Replace(":", "").ToUpperInvariant();
        }
    }
}
