/*
 * Small shared helpers: lenient number parsing, matching text against value configs, enum
 * description lookup, log cleanup, zip extraction, encrypted file writes and starting updater
 * programs. Both updater entry points go through StartUpdater, which takes every path from the
 * application's base directory and reports a failed start through ExecuteResult instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace CommonUtils
{
    /// <summary>
    /// 公共方法
    /// </summary>
    public static class DataFunction
    {
        /// <summary>
        /// The TryParse result is ignored, so null, empty or malformed text all give 0, the same as
        /// a real "0"; parsing follows the current culture.
        /// </summary>
        public static int ConvertToInt(this string value)
        {
            int.TryParse(value, out int result);
            return result;
        }

        public static long ConvertToInt64(this string value)
        {
            long.TryParse(value, out long result);
            return result;
        }

        /// <summary>
        /// Falls back to 0 in the same way; the current culture decides whether "," or "." is the
        /// decimal separator.
        /// </summary>
        public static double ConvertToDouble(this string value)
        {
            double.TryParse(value, out double result);
            return result;
        }

        /// <summary>
        /// Throws when text is null; an empty value is found at index 0, so it returns true.
        /// </summary>
        public static bool Contains(this string text, string value, StringComparison comparison)
        {
            return text.IndexOf(value, comparison) >= 0;
        }

        /// <summary>
        /// 文本是否匹配取值配置：方式“等于”为相等，其他为包含，不区分大小写
        /// </summary>
        public static bool IsMateValue(this string text, List<MateValueConfig> configs)
        {
            // A null list gives false, which covers ReadConfig.MateValueConfigs while no config
            // has been loaded.
            if (text == null || configs == null)
            {
                return false;
            }
            // Entries with a null Value are skipped, and one matching entry is enough. Example:
            // text "ABC-100" with Value "abc" matches under any other Way but not under "等于".
            return configs.Any(c => c.Value != null && (c.Way == "等于"
                ? string.Equals(text, c.Value, StringComparison.OrdinalIgnoreCase)
                : text.Contains(c.Value, StringComparison.OrdinalIgnoreCase)));
        }

        public static string GetEnumDescription(Enum value)
        {
            if (value == null)
            {
                return null;
            }
            // Finds the enum field by the value's name and returns its DescriptionAttribute text,
            // or the name itself when the field has none.
            var field = value.GetType().GetField(value.ToString());
            var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute?.Description ?? value.ToString();
        }

        public static T? GetEnumByDescription<T>(string description) where T : struct, Enum
        {
            // Returns the first member whose description equals the text exactly and
            // case-sensitively; undecorated members describe themselves by name, so their name
            // also works. No match gives null.
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                if (GetEnumDescription(value) == description)
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// 删除 log 文件夹中 30 天前的日志
        /// </summary>
        public static void CleanLog()
        {
            // Only files directly inside the log folder are checked, by last write time against
            // the current local time; a failed Delete throws to the caller.
            string logPath = AppDomain.CurrentDomain.BaseDirectory + "log";
            if (!Directory.Exists(logPath))
            {
                return;
            }
            foreach (var file in new DirectoryInfo(logPath).GetFiles())
            {
                if (file.LastWriteTime < DateTime.Now.AddDays(-30))
                {
                    file.Delete();
                }
            }
        }

        /// <summary>
        /// 解压全部文件，覆盖已有文件
        /// </summary>
        public static void UnZip(string zipPath, string directory)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // Each parent folder is created first; an entry with an empty Name is a folder
                    // entry and only gets its folder, while file entries overwrite existing files.
                    string target = Path.Combine(directory, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (!string.IsNullOrEmpty(entry.Name))
                    {
                        entry.ExtractToFile(target, true);
                    }
                }
            }
        }

        /// <summary>
        /// 加密后写入文件
        /// </summary>
        public static void WriteTextToFile(string path, string text)
        {
            // Counterpart of ReadConfig.ReadFile, which decrypts with CryptoHelper.Decrypt.
            File.WriteAllText(path, CryptoHelper.Encrypt(text));
        }

        public static ExecuteResult UpdateService(string oldVersion)
        {
            return StartUpdater("updateService", "UpdateService.exe", oldVersion);
        }

        public static ExecuteResult UpdateInstallForm(string oldVersion)
        {
            return StartUpdater("updateInstallForm", "UpdateInstallForm.exe", oldVersion);
        }

        /// <summary>
        /// 启动更新程序：参数为下载目录、程序目录、旧版本号
        /// </summary>
        private static ExecuteResult StartUpdater(string folder, string exeName, string oldVersion)
        {
            try
            {
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // Three quoted arguments: the download folder, the base directory and oldVersion.
                // The base directory's trailing separator is trimmed because a backslash just
                // before a closing quote would escape that quote on the Windows command line.
                string arguments = $"\"{baseDirectory}{folder}\\downloadFile\" \"{baseDirectory.TrimEnd('\\', '/')}\" \"{oldVersion}\"";
                // Starts the updater and returns at once without waiting for it; a launch error
                // such as a missing exe comes back as IsOk false with the exception message.
                Process.Start(new ProcessStartInfo(Path.Combine(baseDirectory, folder, exeName), arguments) { UseShellExecute = false });
                return new ExecuteResult { IsOk = true };
            }
            catch (Exception ex)
            {
                return new ExecuteResult { IsOk = false, Message = ex.Message };
            }
        }
    }
}
