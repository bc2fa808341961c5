/*
 * Calls the CommonUtils upload API against the server named in args[0] and prints each
 * ExecuteResult in turn: machine info, a QR code and its polling status, and the device list
 * before and after a binding. It then writes a machine list to a temp file with
 * DataFunction.WriteTextToFile, prints the raw file and reads it back through
 * WriteConfig.ReadMachineConfigs. With a second argument it also reads one printer over SNMP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonUtils;
using CommonUtils.BrandObject;
using Newtonsoft.Json;

namespace CommonUtilsExample
{
    /// <summary>
    /// 用法：CommonUtilsExample.exe 服务器地址 [打印机 IP]
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            UploadHttpData._ip = args[0];
            ReadConfig.CustomCode = "C001";

            Print("SendMachineInfo", UploadHttpData.SendMachineInfo(new SendMachineInfo
            {
                brand = "RICOH", mode = "MP C3004", ip_address = "10.213.0.2", port = 161, clour_type = 1702,
                machine_number = "M-1", report_time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            }));
            var qr = UploadHttpData.CreateQr();
            Print("CreateQr", qr);
            // Takes the uid from CreateQr's result, so this line depends on that Value's string
            // form being JSON with a uid field.
            Print("PollingQuery", UploadHttpData.PollingQuery(JsonConvert.DeserializeObject<CreateQrData>(qr.Value.ToString()).uid));
            Print("GetDeviceList", UploadHttpData.GetDeviceList("C001"));
            Print("BindDeviceList", UploadHttpData.BindDeviceList(JsonConvert.SerializeObject(new BindDeviceData
            {
                bindTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), customerId = "C001", deviceGroupId = "G2",
                macCode = "02:42:0a:d5:00:03", brand = "CANON", mode = "iR-ADV 4545"
            })));
            // Repeats the query after BindDeviceList, so the output shows the device list both
            // before and after the binding.
            Print("GetDeviceList", UploadHttpData.GetDeviceList("C001"));

            // 加密的机器列表：写入后读回
            string machineFile = Path.Combine(Path.GetTempPath(), "machine-configs");
            DataFunction.WriteTextToFile(machineFile, JsonConvert.SerializeObject(new List<MachineConfig>
            {
                new MachineConfig { Brand = "RICOH", IpAddress = "10.213.0.2", Port = 161, MachineNo = "M-1", Mac = "02:42:0a:d5:00:02" }
            }));
            Console.WriteLine("加密文件内容: " + File.ReadAllText(machineFile));
            WriteConfig.ReadMachineConfigs(machineFile);
            Console.WriteLine("ReadMachineConfigs: " + JsonConvert.SerializeObject(WriteConfig.machineConfigs));

            if (args.Length > 1)
            {
                // 读一台打印机：品牌从 OID 配置里的品牌 OID 读出
                ReadConfig.GetOidData();
                ReadConfig.GetValueConfig();
                ReadConfig.GetFindNumDatas();
                var machine = new MachineConfig { IpAddress = args[1], Port = 161 };
                // Reads the brand over SNMP from the first Brand OID, after the three ReadConfig
                // loads above; FirstOrDefault()?.Value leaves Brand null when the read returns
                // nothing.
                machine.Brand = SnmpHelper.GetDataByOid(ReadConfig.printerOidConfigs.Brand[0].Oid, machine.IpAddress, machine.Port).FirstOrDefault()?.Value;
                // The brand text is turned into a Brand enum by its description, and the resulting
                // brand object fills the remaining fields printed below.
                BaseObject.CreateBrandObject(DataFunction.GetEnumByDescription<Brand>(machine.Brand)).GetMachineMsg(machine);
                Console.WriteLine($"品牌: {machine.Brand} 型号: {machine.Mode} 序列号: {machine.MachineSn} 速度: {machine.Speed} " +
                                  $"颜色: {machine.ColourTypeStr} 黑白计数器: {machine.black_white_counter} 彩色计数器: {machine.colour_counter}");
            }
        }

        /// <summary>
        /// Value is serialized to JSON, so a string Value prints in quotes and a missing one prints
        /// as null.
        /// </summary>
        private static void Print(string name, ExecuteResult result)
        {
            Console.WriteLine($"{name}: IsOk={result.IsOk} Message={result.Message} Value={JsonConvert.SerializeObject(result.Value)}");
        }
    }
}
