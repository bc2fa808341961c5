/*
 * Calls UploadHttpData and ReadConfig against the fixture's HTTP server and checks two things:
 * what the server recorded, and the IsOk, Message and Value of the client's result. It also covers
 * refused, failing and unreachable calls. Each constructor sets the static _ip and CustomCode
 * again because other test classes change them. Those shared statics rely on the assembly-wide
 * setting that disables parallel test runs.
 */
using System.Collections.Generic;
using System.Linq;
using CommonUtils;
using Newtonsoft.Json;
using Xunit;

namespace PrinterMonitor.Tests
{
    public class ServerCallTests : IClassFixture<StandIns>
    {
        private readonly StandIns standIns;

        public ServerCallTests(StandIns standIns)
        {
            this.standIns = standIns;
            UploadHttpData._ip = standIns.Url;
            ReadConfig.CustomCode = "C001";
        }

        [Fact]
        public void CounterReport_ArrivesWithItsNumbers()
        {
            // Only the two counters given here are non-zero, and both arrive unchanged.
            var result = UploadHttpData.SendDateReport(new SendDateReportData { customerId = "C001", deviceGroupId = "M-7", blackWhiteCounter = 321, cyanCounter = 45 });

            Assert.True(result.IsOk, result.Message);
            var report = standIns.Server.ReportsTo("/api/iot-counter").Last(r => (string)r["deviceGroupId"] == "M-7");
            Assert.Equal(321, (long)report["blackWhiteCounter"]);
            Assert.Equal(45, (long)report["cyanCounter"]);
        }

        [Fact]
        public void AllZeroCounterReport_IsRefusedBeforeSending()
        {
            // All counters default to 0, so the client refuses before posting and the server has
            // nothing for M-0.
            var result = UploadHttpData.SendDateReport(new SendDateReportData { customerId = "C001", deviceGroupId = "M-0" });

            Assert.False(result.IsOk);
            Assert.DoesNotContain(standIns.Server.ReportsTo("/api/iot-counter"), r => (string)r["deviceGroupId"] == "M-0");
        }

        [Fact]
        public void ServerError_GivesIsOkFalseWithTheServersMessage()
        {
            // Without a customerId the server answers with an error, and its message reaches
            // Message unchanged.
            var result = UploadHttpData.SendPowerData(new SendPowderData { deviceGroupId = "M-1", toneyNum = 5 });

            Assert.False(result.IsOk);
            Assert.Equal("缺少 customerId", result.Message);
        }

        [Fact]
        public void UnreachableServer_GivesIsOkFalse()
        {
            // Pointing the client at a local port with no server makes every call below fail to
            // connect. Each call gives IsOk false instead of throwing.
            UploadHttpData._ip = "http://127.0.0.1:" + StandIns.FreePort();

            Assert.False(UploadHttpData.SendFaultCode(new SendFaultCode { customerId = "C001" }).IsOk);
            Assert.False(UploadHttpData.FindLatestVersion().IsOk);
            Assert.False(UploadHttpData.GetDeviceList("C001").IsOk);
        }

        [Fact]
        public void ExceptionLog_PostsEachTextOnce()
        {
            var machine = new MachineConfig { Brand = "RICOH", IpAddress = "10.0.0.9", Port = 161 };

            // The second identical text is not posted again. The port goes out as the string
            // "161".
            LogHelper.WriteLog("测试异常：只上报一次", true, machine);
            LogHelper.WriteLog("测试异常：只上报一次", true, machine);

            var logs = standIns.Server.ReportsTo("/api/iot-exception-log").Where(r => (string)r["exceptionDescribe"] == "测试异常：只上报一次").ToList();
            Assert.Equal("161", (string)Assert.Single(logs)["port"]);
        }

        [Fact]
        public void DeviceList_SplitsProductInfo_MapsColourType_AndShowsBinding()
        {
            // Value holds a List<DeviceList>, captured here before the binding.
            var before = (List<DeviceList>)UploadHttpData.GetDeviceList("C001").Value;
            // BindDeviceList takes the request as a JSON string, not as an object.
            var bind = UploadHttpData.BindDeviceList(JsonConvert.SerializeObject(new BindDeviceData { customerId = "C001", macCode = "02:42:0a:d5:00:03", deviceGroupId = "G2" }));
            var after = (List<DeviceList>)UploadHttpData.GetDeviceList("C001").Value;

            Assert.True(bind.IsOk);
            Assert.Equal(2, before.Count);
            var canon = after.Single(d => d.macNumber == "02:42:0a:d5:00:03");
            Assert.Equal("CANON", canon.Brand);
            Assert.Equal("iR-ADV 4545", canon.Mode);
            Assert.Equal("黑白机", canon.ColourTypeStr);
            Assert.Equal("彩机", after.Single(d => d.Brand == "RICOH").ColourTypeStr);
            // The group name comes from the server for the bound group G2, and bindState moves
            // from 1 to 2 once the device is bound.
            Assert.Equal("二号机组", canon.groupName);
            Assert.Equal("1", before.Single(d => d.Brand == "CANON").bindState);
            Assert.Equal("2", canon.bindState);
        }

        [Fact]
        public void ServerReaders_FillTheirFields_AndKeepThemWhenTheCallFails()
        {
            ReadConfig.GetOidData();
            ReadConfig.GetValueConfig();
            ReadConfig.GetFindNumDatas();
            // FindCustomConfig fills CustomTime with the customer's intervals.
            ReadConfig.FindCustomConfig("C001");
            var oidConfigs = ReadConfig.printerOidConfigs;

            Assert.Equal("1.3.6.1.4.1.64999.1.1.0", Assert.Single(oidConfigs.Brand).Oid);
            Assert.Contains(ReadConfig.MateValueConfigs, c => c.Brand == "RICOH" && c.Item == "彩色计数器");
            Assert.Contains(ReadConfig.FindNumDatas, c => c.numCode == "20001" && c.state == "是");
            Assert.Equal(1, ReadConfig.CustomTime.uploadCounterTime);

            // An unknown customer and an unreachable server both leave the earlier values in
            // place. The OID settings even stay the same instance.
            ReadConfig.FindCustomConfig("NO-SUCH-CUSTOMER");
            UploadHttpData._ip = "http://127.0.0.1:" + StandIns.FreePort();
            ReadConfig.GetOidData();

            Assert.Equal(1, ReadConfig.CustomTime.uploadCounterTime);
            Assert.Same(oidConfigs, ReadConfig.printerOidConfigs);
        }
    }
}
