/*
 * Reads the printer SNMP agent at StandIns.PrinterIp through each brand's BaseObject and checks
 * what the brand code derives from it and posts to the fixture's server. The constructor loads
 * OID, value-matching and fault-code settings from that server into ReadConfig statics before any
 * brand object is used. Reports are filtered by a machine number unique to each test, so reports
 * left by other tests do not count.
 */
using System.Collections.Generic;
using System.Linq;
using CommonUtils;
using CommonUtils.BrandObject;
using Xunit;

namespace PrinterMonitor.Tests
{
    /// <summary>
    /// 读打印机替身（snmpd，tests/run.sh 启动）并上报到服务器替身
    /// </summary>
    public class PrinterTests : IClassFixture<StandIns>
    {
        private readonly StandIns standIns;

        public PrinterTests(StandIns standIns)
        {
            this.standIns = standIns;
            UploadHttpData._ip = standIns.Url;
            ReadConfig.GetOidData();
            ReadConfig.GetValueConfig();
            ReadConfig.GetFindNumDatas();
            // Resetting the sent-fault record means faults sent by earlier tests do not count as
            // already sent. The brand code creates the record again when it sends.
            ReadConfig.hasSendFaultCodes = null;
        }

        /// <summary>
        /// The brand description maps to a Brand enum, and GetMachineMsg fills the model, serial,
        /// speed, colour type and counters from the agent.
        /// </summary>
        private static MachineConfig Machine(string brand, string machineNo = "M-1", string ip = StandIns.PrinterIp)
        {
            var machine = new MachineConfig { Brand = brand, IpAddress = ip, Port = 161, MachineNo = machineNo, CustomerId = "C001" };
            BaseObject.CreateBrandObject(DataFunction.GetEnumByDescription<Brand>(brand)).GetMachineMsg(machine);
            return machine;
        }

        /// <summary>
        /// Colour models report 12345 black-and-white and 2655 colour pages. Black-and-white models
        /// report 15000 and 0, which equals 12345 + 2655.
        /// </summary>
        [Theory]
        [InlineData("RICOH", "MP C3004", "彩机", 12345, 2655)]
        [InlineData("KONICA MINOLTA", "bizhub C300i", "彩机", 12345, 2655)] // 柯美：';' 分隔的 OID 相加
        [InlineData("FUJI XEROX", "VersaLink C7020", "黑白机", 15000, 0)]
        [InlineData("CANON", "iR-ADV 4545", "黑白机", 15000, 0)]
        [InlineData("Xerox", "VersaLink C7020", "彩机", 12345, 2655)]
        [InlineData("FUJIFILM", "VersaLink C7020", "彩机", 12345, 2655)]
        [InlineData("EPSON", "WF-C5790", "黑白机", 15000, 0)]
        public void GetMachineMsg_ReadsModelColourAndCounters(string brand, string mode, string colour, long blackWhite, long colourCounter)
        {
            var machine = Machine(brand);

            Assert.Equal(mode, machine.Mode);
            Assert.Equal("SN-20261218", machine.MachineSn);
            Assert.Equal(30, machine.Speed);
            Assert.Equal(colour, machine.ColourTypeStr);
            Assert.Equal(blackWhite, machine.black_white_counter);
            Assert.Equal(colourCounter, machine.colour_counter);
        }

        [Fact]
        public void GetValueByTwoOid_ReadsTheRowOfTheNamesIndex()
        {
            var machine = new MachineConfig { Brand = "RICOH", IpAddress = StandIns.PrinterIp, Port = 161 };
            // The Powder_Bottle row whose value names magenta gives an OID that carries that row's
            // index.
            var magenta = GetValueByOid.GetValue(machine, ReadConfig.printerOidConfigs.Powder_Bottle).Single(t => t.Value == "Magenta Toner");

            // Reads Powder_Num at the same row index, which gives a level of 80.
            var level = GetValueByOid.GetValueByTwoOid(machine, magenta.Oid, ReadConfig.printerOidConfigs.Powder_Num);

            Assert.Equal("80", Assert.Single(level).Value);
        }

        [Fact]
        public void Faults_AreSentOnceWhileTheyLast_AgainAfterTheyCleared_AndMarkedCodesNever()
        {
            var machine = Machine("RICOH", "M-F");
            var ricoh = BaseObject.CreateBrandObject(Brand.RICOH);
            // Counts only this test's M-F reports, in send order.
            List<string> Sent() => standIns.Server.ReportsTo("/api/iot-state").Where(r => (string)r["deviceGroupId"] == "M-F").Select(r => (string)r["numCode"]).ToList();

            // The second call while the same faults persist adds no reports, so only the two codes
            // appear.
            ricoh.UploadException(machine);
            ricoh.UploadException(machine);
            Assert.Equal(new[] { "10010", "54200" }, Sent().OrderBy(c => c));
            // The 54200 report carries the scCode 542.
            Assert.Equal("542", (string)standIns.Server.ReportsTo("/api/iot-state").Last(r => (string)r["numCode"] == "54200")["scCode"]);

            var alerts = ReadConfig.printerOidConfigs.Exception.Single(c => c.Brand == "RICOH");
            string alertOid = alerts.Oid;
            // This OID has no data on the agent, so this call sees no faults, as if they had
            // cleared.
            alerts.Oid = "1.3.6.1.4.1.64999.9";
            ricoh.UploadException(machine);
            alerts.Oid = alertOid;
            // With the alert OID restored the faults return and are sent again, making 2 + 2 = 4
            // reports.
            ricoh.UploadException(machine);

            Assert.Equal(4, Sent().Count);
            // 20001 is marked 是 in the fault-code settings (see ServerCallTests), and such codes
            // are never sent.
            Assert.DoesNotContain("20001", Sent());
        }

        [Theory]
        [InlineData("Xerox")]
        [InlineData("FUJIFILM")]
        [InlineData("FUJI XEROX")]
        public void XeroxFaults_WithCodeAndDescription_AreSentAndStoredOnce(string brand)
        {
            var machine = Machine(brand, "M-" + brand);

            BaseObject.CreateBrandObject(DataFunction.GetEnumByDescription<Brand>(brand)).UploadException(machine);

            var sent = standIns.Server.ReportsTo("/api/iot-state").Where(r => (string)r["deviceGroupId"] == machine.MachineNo).Select(r => (string)r["stateDescribe"]).ToList();
            Assert.Contains("Paper jam in tray 1 {10010}", sent);
            Assert.Equal(sent.Distinct(), sent);
            // Each sent description has exactly one entry in hasSendFaultCodes for this machine.
            Assert.Equal(sent.Count, ReadConfig.hasSendFaultCodes.Count(c => c.deviceGroupId == machine.MachineNo));
        }

        [Fact]
        public void TonerLevels_ReachTheServerWithTheirCounters()
        {
            BaseObject.CreateBrandObject(Brand.RICOH).UploadPowder(Machine("RICOH", "M-T"));
            BaseObject.CreateBrandObject(Brand.XEROX2).UploadPowder(Machine("Xerox", "M-X"));

            var reports = standIns.Server.ReportsTo("/api/iot-powder");
            var black = reports.Last(r => (string)r["deviceGroupId"] == "M-T" && (string)r["toneybottleName"] == "Black Toner");
            var cyan = reports.Last(r => (string)r["deviceGroupId"] == "M-T" && (string)r["toneybottleName"] == "Cyan Toner");
            var xeroxYellow = reports.Last(r => (string)r["deviceGroupId"] == "M-X" && (string)r["toneybottleName"] == "Yellow Toner");
            // Black toner reports level 160 and carries the black-and-white counter 12345. Cyan
            // carries the colour counter 2655.
            Assert.Equal(160, (long)black["toneyNum"]);
            Assert.Equal(12345, (long)black["counter"]);
            Assert.Equal(2655, (long)cyan["counter"]);
            Assert.Equal(20, (long)xeroxYellow["toneyNum"]); // 施乐：40 / 200 = 20%
        }

        [Fact]
        public void UnreachablePrinter_GivesEmptyResults()
        {
            var machine = Machine("RICOH", "M-U", "127.0.0.1");

            Assert.Empty(SnmpHelper.GetDataByOid("1.3.6.1.4.1.64999", "127.0.0.1", 161));
            Assert.Null(machine.Mode);
            Assert.Equal(0, machine.black_white_counter);
        }
    }
}
