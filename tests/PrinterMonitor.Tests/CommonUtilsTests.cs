/*
 * Checks helpers from the shared CommonUtils library without any running server. It covers
 * matching a value by a chosen way, numeric conversions that fall back to zero, and brand lookup
 * by enum description. It also covers recreating the log folder and encryption round trips. The
 * last test writes encrypted settings files into a fresh folder and reads them back. The
 * ReadConfig and UploadHttpData statics it fills are shared with every other test class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommonUtils;
using CommonUtils.BrandObject;
using Xunit;

namespace PrinterMonitor.Tests
{
    public class CommonUtilsTests
    {
        [Fact]
        public void IsMateValue_EqualWayMatchesWholeText_OtherWayMatchesPart_IgnoringCase()
        {
            // 等于 ("equals") compares the whole text and 包含 ("contains") a substring, and the
            // asserts below show that both ignore case.
            var equal = new List<MateValueConfig> { new MateValueConfig { Value = "Black", Way = "等于" } };
            var contains = new List<MateValueConfig> { new MateValueConfig { Value = "Black", Way = "包含" } };

            Assert.True("black".IsMateValue(equal));
            Assert.False("Black Toner".IsMateValue(equal));
            Assert.True("BLACK Toner".IsMateValue(contains));
            Assert.False("Cyan Toner".IsMateValue(contains));
            // A null text gives false instead of throwing.
            Assert.False(((string)null).IsMateValue(contains));
        }

        [Fact]
        public void Conversions_GiveZeroForNullOrBadText()
        {
            Assert.Equal(42, "42".ConvertToInt());
            // "4x" is not a whole number, so the result is 0 and not the leading 4.
            Assert.Equal(0, "4x".ConvertToInt());
            Assert.Equal(0L, ((string)null).ConvertToInt64());
            // 12345678901 is above int's range, so only the 64-bit conversion can hold it.
            Assert.Equal(12345678901L, "12345678901".ConvertToInt64());
            Assert.Equal(0d, "abc".ConvertToDouble());
        }

        [Fact]
        public void GetEnumByDescription_FindsBrandByItsDescription_OrNull()
        {
            Assert.Equal(Brand.KONICA, DataFunction.GetEnumByDescription<Brand>("KONICA MINOLTA"));
            Assert.Equal("FUJI XEROX", DataFunction.GetEnumDescription(Brand.XEROX));
            // A description that no Brand member carries gives null, so this lookup returns a
            // nullable enum.
            Assert.Null(DataFunction.GetEnumByDescription<Brand>("HP"));
        }

        [Fact]
        public void WriteLog_CreatesAMissingLogFolder()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
            // The recursive delete also removes earlier logs, so the single file found afterwards
            // can only be the one this WriteLog call created.
            Directory.Delete(log, true);

            LogHelper.WriteLog("日志目录被删后写入");

            Assert.Contains("日志目录被删后写入", File.ReadAllText(Assert.Single(Directory.GetFiles(log))));
        }

        [Fact]
        public void CryptoHelper_RoundTripsText_AndDoesNotStoreItPlain()
        {
            string encrypted = CryptoHelper.Encrypt("客户 C001");
            // The ciphertext must not contain the plain customer code.
            Assert.DoesNotContain("C001", encrypted);
            Assert.Equal("客户 C001", CryptoHelper.Decrypt(encrypted));
        }

        [Fact]
        public void SettingsFilesWrittenEncrypted_AreReadBackByReadConfig()
        {
            // A unique folder per run keeps files from earlier runs out of the read-back.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // WriteTextToFile stores the text encrypted, and the ReadConfig readers below decrypt
            // it.
            DataFunction.WriteTextToFile(Path.Combine(dir, LocalConfigFileName.CustomCode), "C001");
            DataFunction.WriteTextToFile(Path.Combine(dir, LocalConfigFileName.HttpConfig), "{\"ip\":\"http://127.0.0.1:1\",\"user\":\"u\",\"password\":\"p\"}");
            DataFunction.WriteTextToFile(Path.Combine(dir, LocalConfigFileName.MacMachineNumConfig), "[{\"Mac\":\"02-AA-BB-CC-DD-01\",\"MachineNumber\":\"M-1\"}]");

            ReadConfig.GetCustomCode(Path.Combine(dir, LocalConfigFileName.CustomCode));
            ReadConfig.GetHttpConfig(Path.Combine(dir, LocalConfigFileName.HttpConfig));
            ReadConfig.GetMacMachineNumConfig(Path.Combine(dir, LocalConfigFileName.MacMachineNumConfig));
            // A missing file leaves LatestVersion null instead of throwing.
            ReadConfig.GetLatestVersion(Path.Combine(dir, "missing"));

            Assert.Equal("C001", ReadConfig.CustomCode);
            // GetHttpConfig sets static fields on UploadHttpData. Tests that need their own server
            // therefore set _ip again in their constructors.
            Assert.Equal("http://127.0.0.1:1", UploadHttpData._ip);
            Assert.Equal("p", UploadHttpData._password);
            Assert.Equal("M-1", Assert.Single(ReadConfig.MacMachineNumbers).MachineNumber);
            Assert.Null(ReadConfig.LatestVersion);
        }
    }
}
