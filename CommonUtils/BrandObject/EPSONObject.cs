/*
 * Reads an Epson printer's model, serial number, speed, device OID, colour type and page counters
 * through OID queries on the MachineConfig, then reports counters, faults and toner or ink levels
 * through UploadHttpData. GetMachineMsg sets ColourType before it calls GetCounter, and GetCounter
 * chooses its query path from ColourType, so ColourType must be set before any counter, fault or
 * toner upload. UploadException keeps the shared ReadConfig.hasSendFaultCodes list of faults
 * already reported for each device. It drops faults that have cleared and sends only new ones, so
 * a fault that persists is reported once. GetNumCode splits each fault text into a jam, SC or
 * state category plus a code in braces, and CheckNumData drops codes that the FindNumDatas entries
 * mark with "是".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonUtils.BrandObject
{
    /// <summary>
    /// 爱普生对象
    /// </summary>
    public class EPSONObject : BaseObject
    {
        /// <summary>
        /// Each OID read keeps only the Value of the first returned row, so a null or empty result
        /// leaves the field null. The steps run in order because GetCounter at the end reads the
        /// ColourType set just before it.
        /// </summary>
        public override void GetMachineMsg(MachineConfig machineConfig)
        {

            GetMode(machineConfig);
            machineConfig.MachineSn = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineSn)?.FirstOrDefault()?.Value;

            machineConfig.Speed = DataFunction.ConvertToInt(GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Speed)?.FirstOrDefault()?.Value);
            machineConfig.DevOid = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.DevOid)?.FirstOrDefault()?.Value;
            // ColourType must be assigned here, before GetCounter below, or the counter lookup
            // takes the wrong branch or returns zeros.
            machineConfig.ColourType = GetColor(machineConfig);
            machineConfig.ColourTypeStr = machineConfig.ColourType == (int)MachineColourType.Color ? "彩机" : "黑白机";
            var counter = GetCounter(machineConfig);
            machineConfig.black_white_counter = counter.black_white_counter;
            machineConfig.colour_counter = counter.colour_counter;
        }

        /// <summary>
        /// 获取型号
        /// </summary>
        /// <param name="machineConfig"></param>
        private static void GetMode(MachineConfig machineConfig)
        {
            List<TableData> brandAndModeDatas = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.BrandAndMode);
            var brandAndMode = brandAndModeDatas?.FirstOrDefault()?.Value;
            if (!string.IsNullOrEmpty(brandAndMode) && brandAndMode.Contains("EPSON"))
            {
                machineConfig.Mode = brandAndMode.Replace("EPSON ", "").Trim();
            }
            else
            {
                List<TableData> modeDatas = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Mode);
                machineConfig.Mode = modeDatas?.FirstOrDefault()?.Value;
            }
        }

        /// <summary>
        /// 获取彩色
        /// </summary>
        /// <param name="machineConfig"></param>
        /// <returns></returns>
        private static int GetColor(MachineConfig machineConfig)
        {

            // Returns Color as soon as any cartridge description matches the rules stored under
            // the magenta-cartridge item. With no match, or no rows, the machine counts as
            // monochrome.
            List<TableData> powderBottleDatas = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Powder_Bottle);
            List<string> powderBottles = powderBottleDatas.Select(c => c.Value).ToList();
            foreach (string powder_Bottle in powderBottles)
            {
                if (DataFunction.IsMateValue(powder_Bottle, MateValueConfigs.FindAll(c => c.Item == "品红色墨盒")))
                {
                    return (int)MachineColourType.Color;
                }
            }
            return (int)MachineColourType.WhiteAndBlack;
        }

        /// <summary>
        /// 上传机器信息
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void UploadMachineMsg(MachineConfig machineConfig)
        {
            // Does the identity part of GetMachineMsg without colour or counters. A missing model
            // is only logged, and the serial, speed and device OID are still read.
            GetMode(machineConfig);
            if (string.IsNullOrEmpty(machineConfig.Mode))
            {
                LogHelper.WriteLog("查询不到型号：" + Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig), false);
            }
            machineConfig.MachineSn = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineSn)?.FirstOrDefault()?.Value;
            machineConfig.Speed = DataFunction.ConvertToInt(GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Speed)?.FirstOrDefault()?.Value);
            machineConfig.DevOid = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.DevOid)?.FirstOrDefault()?.Value;
        }

        /// <summary>
        /// 获取计数器
        /// </summary>
        /// <param name="machineConfig"></param>
        /// <returns></returns>
        public override Counter GetCounter(MachineConfig machineConfig)
        {
            // Every counter starts at 0, and 0 means "not found". If ColourType is neither Color
            // nor WhiteAndBlack, neither branch runs and all counters come back 0. fifth_counter
            // is not assigned anywhere in this method.
            Counter counter = new Counter();

            /**
              * 1、查是否有计数器配置
              * 2、再查黑白机时间配置
              * */
            if (machineConfig.ColourType == (int)MachineColourType.WhiteAndBlack)
            {
                // Monochrome path: each counter-description row that matches the mono-counter
                // rules has its count read at that row's OID through Counter_num. A later matching
                // row with a positive value overwrites an earlier one, so the last positive match
                // wins.
                List<TableData> tableDatas = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_content);

                foreach (var item in tableDatas)
                {
                    if (DataFunction.IsMateValue(item.Value, MateValueConfigs.FindAll(c => c.Item == "黑白机-计数器")))
                    {
                        var value = DataFunction.ConvertToInt64(GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Counter_num)?.FirstOrDefault()?.Value);

                        if (value > 0)
                        {
                            counter.black_white_counter = value;
                        }
                    }
                }

                // Falls back to the fixed mono-machine counter OID only when no described counter
                // gave a positive value.
                if (counter.black_white_counter == 0)
                {
                    long value = DataFunction.ConvertToInt64(GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_blackMachine)?.FirstOrDefault()?.Value);
                    counter.black_white_counter = value;
                }
                if (counter.black_white_counter == 0)
                {
                    LogHelper.WriteLog("黑白机查询不到计数器：" + Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                }
            }
            else if (machineConfig.ColourType == (int)MachineColourType.Color)
            {
                // Colour path: each configured candidate OID is wrapped in a one-item list so the
                // candidates can be tried one by one, in configuration order. The first positive
                // value is kept. For example, if the first candidate reads "0" and the second
                // reads "12345", the result is 12345.
                foreach (var oidConfig in ReadConfig.printerOidConfigs.Epson_counter_black)
                {
                    var oids = new List<OidConfig>
                    {
                       new OidConfig{ Brand=oidConfig.Brand, Oid=oidConfig.Oid,Mode=oidConfig.Mode}
                    };
                    string value = GetValueByOid.GetValue(machineConfig, oids)?.FirstOrDefault()?.Value;
                    var num = DataFunction.ConvertToInt64(value);
                    if (num > 0)
                    {
                        counter.black_white_counter = num;
                        break;
                    }
                }

                if (counter.black_white_counter == 0)
                {
                    LogHelper.WriteLog("彩机查询不到黑白计数器：" + Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                }
                // Tries the colour-counter candidates in the same way, independently of the black
                // result, so either counter can be 0 while the other is set.
                foreach (var oidConfig in ReadConfig.printerOidConfigs.Epson_counter_color)
                {
                    var oids = new List<OidConfig>
                    {
                       new OidConfig{ Brand=oidConfig.Brand, Oid=oidConfig.Oid,Mode=oidConfig.Mode}
                    };
                    string value = GetValueByOid.GetValue(machineConfig, oids)?.FirstOrDefault()?.Value;
                    var num = DataFunction.ConvertToInt64(value);
                    if (num > 0)
                    {
                        counter.colour_counter = num;
                        break;
                    }
                }
                if (counter.colour_counter == 0)
                {
                    LogHelper.WriteLog("彩机查询不到彩色计数器：" + Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                }
            }
            return counter;

        }

        /// <summary>
        /// 上报计数器
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void UploadCounter(MachineConfig machineConfig)
        {
            // reportTime uses local time. The single colour counter is copied into the cyan,
            // magenta and yellow fields. fifth_counter carries whatever Counter starts with,
            // because GetCounter never sets it.
            var sendDateReportData = new SendDateReportData()
            {
                deviceGroupId = machineConfig.MachineNo,
                customerId = machineConfig.CustomerId,
                reportTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            var counter = GetCounter(machineConfig);
            sendDateReportData.blackWhiteCounter = counter.black_white_counter;
            sendDateReportData.cyanCounter = counter.colour_counter;
            sendDateReportData.magentaCounter = counter.colour_counter;
            sendDateReportData.yellowCounter = counter.colour_counter;
            sendDateReportData.fifthCounter = counter.fifth_counter;

            // A failed upload is only logged and is not retried here.
            var result = UploadHttpData.SendDateReport(sendDateReportData);
            if (!result.IsOk)
            {
                LogHelper.WriteLog("上报机器计数器数据失败：" + result.Message + " 机器数据：" + Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig), false);
            }
        }

        /// <summary>
        /// 上报机器异常
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void UploadException(MachineConfig machineConfig)
        {
            List<TableData> listDatas = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Exception);
            if (listDatas != null && listDatas.Count > 0)
            {
                // machineState is the highest numeric state value among the rows, or null when
                // there are none.
                int? machineState = null;
                var stateDatas = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineState);
                if (stateDatas.Count > 0)
                {
                    machineState = stateDatas.Max(c => Convert.ToInt32(c.Value));
                }


                //获取发送故障码数据

                var currentFaultCodes = new List<SendFaultCode>();
                // Builds one fault record per exception row. The empty-string defaults keep the
                // IsNullOrEmpty checks and the concatenated keys below working. GetNumCode fills
                // one category and numCode, and CheckNumData drops suppressed codes before they
                // are collected.
                foreach (var listData in listDatas)
                {
                    SendFaultCode sendFaultCode = new SendFaultCode()
                    {
                        kernelBrand = machineConfig.Brand,
                        kernelType = machineConfig.Mode,
                        deviceGroupId = machineConfig.MachineNo,
                        customerId = machineConfig.CustomerId,
                        reportTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        machineStateCode = machineState,

                        scCode = "",
                        jam_code = "",
                        stateDescribe = "",
                        sc_describe = "",
                        jamDescribe = "",
                        numCode = ""
                    };
                    GetNumCode(sendFaultCode, listData);

                    if (CheckNumData(sendFaultCode)) currentFaultCodes.Add(sendFaultCode);
                }

                // The list is shared by all machines through ReadConfig and is created lazily, so
                // every check below filters on deviceGroupId.
                if (ReadConfig.hasSendFaultCodes == null)
                {
                    ReadConfig.hasSendFaultCodes = new List<SendFaultCode>();
                }
                // Removes this device's sent jam, SC and state entries whose category-plus-numCode
                // key is absent from the current scan. For example, a sent "Paper jam"+"0101" that
                // no longer appears is dropped, so the jam is reported again if it comes back.
                ReadConfig.hasSendFaultCodes.RemoveAll(c => !string.IsNullOrEmpty(c.jamDescribe) && c.deviceGroupId == machineConfig.MachineNo
                && !currentFaultCodes.Where(x => !string.IsNullOrEmpty(x.jamDescribe) && x.deviceGroupId == machineConfig.MachineNo)
                                       .Select(x => x.jamDescribe + x.numCode).Contains(c.jamDescribe + c.numCode));
                ReadConfig.hasSendFaultCodes.RemoveAll(c => !string.IsNullOrEmpty(c.scCode) && c.deviceGroupId == machineConfig.MachineNo
                && !currentFaultCodes.Where(x => !string.IsNullOrEmpty(x.scCode) && x.deviceGroupId == machineConfig.MachineNo)
                                       .Select(x => x.scCode + x.numCode).Contains(c.scCode + c.numCode));
                ReadConfig.hasSendFaultCodes.RemoveAll(c => !string.IsNullOrEmpty(c.stateDescribe) && c.deviceGroupId == machineConfig.MachineNo
                && !currentFaultCodes.Where(x => !string.IsNullOrEmpty(x.stateDescribe) && x.deviceGroupId == machineConfig.MachineNo)
                                       .Select(x => x.stateDescribe + x.numCode).Contains(c.stateDescribe + c.numCode));
                // Collects current faults whose key is not yet in the sent list, one category at a
                // time. A record is filed under a category only when that category's field is
                // non-empty, so an SC row with no ':' or '{' is never sent.
                var needSendFaultCodes = new List<SendFaultCode>();
                needSendFaultCodes.AddRange(currentFaultCodes.Where(c => !string.IsNullOrEmpty(c.jamDescribe)
                && c.deviceGroupId == machineConfig.MachineNo && !ReadConfig.hasSendFaultCodes.Where(x => !string.IsNullOrEmpty(x.jamDescribe) && x.deviceGroupId == machineConfig.MachineNo)
                                       .Select(x => x.jamDescribe + x.numCode).Contains(c.jamDescribe + c.numCode)).ToList());

                needSendFaultCodes.AddRange(currentFaultCodes.Where(c => !string.IsNullOrEmpty(c.scCode)
               && c.deviceGroupId == machineConfig.MachineNo && !ReadConfig.hasSendFaultCodes.Where(x => !string.IsNullOrEmpty(x.scCode) && x.deviceGroupId == machineConfig.MachineNo)
                                       .Select(x => x.scCode + x.numCode).Contains(c.scCode + c.numCode)).ToList());

                needSendFaultCodes.AddRange(currentFaultCodes.Where(c => !string.IsNullOrEmpty(c.stateDescribe)
               && c.deviceGroupId == machineConfig.MachineNo && !ReadConfig.hasSendFaultCodes.Where(x => !string.IsNullOrEmpty(x.stateDescribe) && x.deviceGroupId == machineConfig.MachineNo)
                                       .Select(x => x.stateDescribe + x.numCode).Contains(c.stateDescribe + c.numCode)).ToList());



                // The counters are read once, and only when something is to be sent. All faults in
                // this batch carry the same counter snapshot.
                if (needSendFaultCodes.Count > 0)
                {
                    var counter = GetCounter(machineConfig);
                    foreach (var item in needSendFaultCodes)
                    {
                        item.blackWhiteCounter = counter.black_white_counter;
                        item.cyanCounter = counter.colour_counter;
                        item.magentaCounter = counter.colour_counter;
                        item.yellowCounter = counter.colour_counter;
                        item.fifthCounter = counter.fifth_counter;
                        var result = UploadHttpData.SendFaultCode(item);
                        if (result.IsOk)
                        {
                            // Only successful sends are recorded, so a failed fault stays "new"
                            // and is attempted again on the next call.
                            ReadConfig.hasSendFaultCodes.Add(item);
                        }
                        else
                        {
                            LogHelper.WriteLog("上报机器异常数据失败：" + result.Message + " 机器数据：" + Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig), false);
                        }

                    }
                }
            }
            else
            {
                // With no exception rows, all of this device's sent entries are cleared, so any
                // fault that appears later is reported afresh.
                ReadConfig.hasSendFaultCodes?.RemoveAll(c => c.deviceGroupId.Equals(machineConfig.MachineNo));
            }
        }

        /// <summary>
        /// 上报粉量
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void UploadPowder(MachineConfig machineConfig)
        {
            // Sends one report per cartridge row, each with the same counter snapshot. If there
            // are no rows, the method only logs.
            var counter = GetCounter(machineConfig);
            List<TableData> powderBottleDatas = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Powder_Bottle);

            if (powderBottleDatas == null || powderBottleDatas.Count == 0)
            {
                LogHelper.WriteLog("机器查询不到粉瓶配置：" + Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig), true, machineConfig);
            }
            else
            {
                foreach (var item in powderBottleDatas)
                {
                    SendPowderData sendPowderData = new SendPowderData()
                    {
                        deviceGroupId = machineConfig.MachineNo,
                        customerId = machineConfig.CustomerId,
                        reportTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),

                        toneybottleName = "",
                        toneyNum = 0,
                        counter = 0,
                        blackWhiteCounter = counter.black_white_counter,
                        cyanCounter = counter.colour_counter
                    };
                    sendPowderData.toneybottleName = item.Value;


                    // The level is read at the cartridge row's OID combined with Powder_Num. A
                    // result of 0 is logged but still uploaded.
                    sendPowderData.toneyNum = DataFunction.ConvertToInt64(GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Powder_Num)?.FirstOrDefault()?.Value);
                    if (sendPowderData.toneyNum == 0)
                    {
                        LogHelper.WriteLog("根据粉瓶找粉量失败，粉瓶描述：" + item.Value + "：" + Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig), false);
                    }
                    // Monochrome machines always use the black-and-white counter. On colour
                    // machines, the black-cartridge rules pick the black counter, the fifth-colour
                    // rules pick fifth_counter, and every other cartridge gets the shared colour
                    // counter.
                    if (machineConfig.ColourType == (int)MachineColourType.WhiteAndBlack)
                    {
                        sendPowderData.counter = counter.black_white_counter;
                    }
                    else
                    {
                        if (DataFunction.IsMateValue(item.Value, MateValueConfigs.FindAll(c => c.Item == "黑色粉瓶")))
                        {
                            sendPowderData.counter = counter.black_white_counter;
                        }
                        else if (DataFunction.IsMateValue(item.Value, MateValueConfigs.FindAll(c => c.Item == "第五色粉瓶")))
                        {
                            sendPowderData.counter = counter.fifth_counter;
                        }
                        else
                        {
                            sendPowderData.counter = counter.colour_counter;
                        }
                    }
                    var result = UploadHttpData.SendPowerData(sendPowderData);
                    if (!result.IsOk)
                    {
                        LogHelper.WriteLog("上报机器粉量数据失败：" + result.Message + " 机器数据：" + Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig), false);
                    }
                }
            }

        }


        /// <summary>
        /// 获取数字码
        /// </summary>
        /// <param name="sendFaultCode"></param>
        /// <param name="exceptionData"></param>
        public void GetNumCode(SendFaultCode sendFaultCode, TableData exceptionData)
        {
            if (DataFunction.IsMateValue(exceptionData.Value, MateValueConfigs.FindAll(c => c.Item == "异常-卡纸")))
            {
                var codes = exceptionData.Value.Split('{', '}');
                if (codes.Length > 1)
                {
                    sendFaultCode.numCode = codes[1];
                }
                sendFaultCode.jamDescribe = exceptionData.Value.Replace("{" + sendFaultCode.numCode + "}", "");

            }
            else if (DataFunction.IsMateValue(exceptionData.Value, MateValueConfigs.FindAll(c => c.Item == "异常-sc")))
            {
                // SC texts take scCode from the segment after the first ':' or '{'. For example,
                // "SC:E-01{123}" gives scCode "E-01" and numCode "123". scCode is the only
                // category field set, so jamDescribe and stateDescribe stay empty.
                var codes2 = exceptionData.Value.Split(':', '{');
                if (codes2.Length > 1)
                {
                    sendFaultCode.scCode = codes2[1];
                }
                var codes = exceptionData.Value.Split('{', '}');
                if (codes.Length > 1)
                {
                    sendFaultCode.numCode = codes[1];
                }


            }
            else
            {
                var codes = exceptionData.Value.Split('{', '}');
                if (codes.Length > 1)
                {
                    sendFaultCode.numCode = codes[1];
                }
                sendFaultCode.stateDescribe = exceptionData.Value.Replace("{" + sendFaultCode.numCode + "}", "");

            }
        }

        /// <summary>
        /// 校验数字码
        /// </summary>
        /// <param name="sendFaultCode"></param>
        /// <returns></returns>
        private bool CheckNumData(SendFaultCode sendFaultCode)
        {
            var findNumDatas = FindNumDatas.Where(c => c.series.Split('/').Where(x => !string.IsNullOrEmpty(x)).Contains(sendFaultCode.kernelType)).ToList();

            if (findNumDatas.Count > 0)
            {
                if (findNumDatas.Any(c => c.numCode == sendFaultCode.numCode && c.state == "是"))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                if (FindNumDatas.Any(c => c.numCode == sendFaultCode.numCode && c.state == "是"))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }
}
