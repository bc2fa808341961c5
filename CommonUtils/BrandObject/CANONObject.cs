/*
 * Collects a printer's identity, colour type and page counters through GetValueByOid lookups, and
 * reports counters, toner bottles and faults through UploadHttpData. GetMachineMsg fills
 * MachineConfig first. GetCounter branches on the ColourType it sets, so the counter, fault and
 * toner uploads need that field set beforehand; for any other value GetCounter returns all zeros.
 * Counter rows are classified by matching their text against MateValueConfigs entries, and each
 * value is then read from Counter_num under the row's own OID. UploadException keeps a shared list
 * in ReadConfig.hasSendFaultCodes so a fault is reported once while it persists, and again after
 * it clears and returns.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonUtils.BrandObject
{
    public class CANONObject : BaseObject
    {
        /// <summary>
        /// Each identity field takes the Value of the first row returned, or null when the lookup
        /// gives no rows; Speed goes through ConvertToInt. ColourType is set before GetCounter is
        /// called because GetCounter branches on it.
        /// </summary>
        public override void GetMachineMsg(MachineConfig machineConfig)
        {
            machineConfig.Mode = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Mode).FirstOrDefault()?.Value;
            machineConfig.MachineSn = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineSn).FirstOrDefault()?.Value;
            machineConfig.Speed = DataFunction.ConvertToInt(GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Speed).FirstOrDefault()?.Value);
            machineConfig.DevOid = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.DevOid).FirstOrDefault()?.Value;

            machineConfig.ColourType = GetColor(machineConfig);
            // ColourTypeStr gets "彩机" only for Color; every other value, including WhiteAndBlack,
            // gets "黑白机".
            machineConfig.ColourTypeStr = machineConfig.ColourType == (int)MachineColourType.Color ? "彩机" : "黑白机";

            Counter counter = GetCounter(machineConfig);
            machineConfig.black_white_counter = counter.black_white_counter;
            machineConfig.colour_counter = counter.colour_counter;
        }

        /// <summary>
        /// A machine counts as colour as soon as any counter-content row matches a "彩色计数器" entry;
        /// with no rows or no match it is treated as black-and-white.
        /// </summary>
        static int GetColor(MachineConfig machineConfig)
        {
            List<TableData> tableDatas = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_content);
            List<string> counterContent = tableDatas.Select(c => c.Value).ToList();
            foreach (var item in counterContent)
            {
                if (DataFunction.IsMateValue(item, MateValueConfigs.FindAll(c => c.Item == "彩色计数器")))
                {
                    return (int)MachineColourType.Color;
                }
            }
            return (int)MachineColourType.WhiteAndBlack;
        }

        /// <summary>
        /// Refreshes only the four identity fields; unlike GetMachineMsg it leaves ColourType and
        /// the counters as they were.
        /// </summary>
        public override void UploadMachineMsg(MachineConfig machineConfig)
        {
            machineConfig.Mode = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Mode).FirstOrDefault()?.Value;
            machineConfig.MachineSn = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineSn).FirstOrDefault()?.Value;
            machineConfig.Speed = DataFunction.ConvertToInt(GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Speed).FirstOrDefault()?.Value);
            machineConfig.DevOid = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.DevOid).FirstOrDefault()?.Value;
        }

        /// <summary>
        /// Builds a Counter from the counter-content table; fields stay 0 when nothing is found,
        /// and for a ColourType that is neither WhiteAndBlack nor Color no lookup is made at all.
        /// </summary>
        public override Counter GetCounter(MachineConfig machineConfig)
        {
            Counter counter = new Counter();

            if (machineConfig.ColourType == (int)MachineColourType.WhiteAndBlack)
            {
                List<TableData> tableDatas = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_content);
                foreach (var item in tableDatas)
                {
                    // Every matching row is read, so when several rows match, the last one with a
                    // positive value wins; readings not above zero never overwrite an earlier
                    // value.
                    if (DataFunction.IsMateValue(item.Value, MateValueConfigs.FindAll(c => c.Item == "黑白机-计数器")))
                    {
                        long black_white_counter = DataFunction.ConvertToInt64(GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Counter_num).FirstOrDefault()?.Value);
                        if (black_white_counter > 0)
                        {
                            counter.black_white_counter = black_white_counter;
                        }
                    }
                }
                // When no table row gave a positive value, the Counter_blackMachine OID is used as
                // a fallback, and its value is taken as it is, even if zero.
                if (counter.black_white_counter == 0)
                {
                    long black_white_counter_config = DataFunction.ConvertToInt64(GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_blackMachine).FirstOrDefault()?.Value);
                    counter.black_white_counter = black_white_counter_config;
                }
                // A counter still zero after the fallback is only logged; the caller receives a
                // zero counter.
                if (counter.black_white_counter == 0)
                {
                    LogHelper.WriteLog("黑白机查询不到计数器：" + JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                }
            }
            else if (machineConfig.ColourType == (int)MachineColourType.Color)
            {
                List<TableData> tableDatas = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_content);
                foreach (var item in tableDatas)
                {
                    // Each row is tested against black, then colour, then fifth-colour entries and
                    // stops at the first category that matches; as in the other branch, the last
                    // positive reading per category wins.
                    if (DataFunction.IsMateValue(item.Value, MateValueConfigs.FindAll(c => c.Item == "黑白计数器")))
                    {
                        long black_white_counter = DataFunction.ConvertToInt64(GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Counter_num).FirstOrDefault()?.Value);
                        if (black_white_counter > 0)
                        {
                            counter.black_white_counter = black_white_counter;
                        }
                    }
                    else if (DataFunction.IsMateValue(item.Value, MateValueConfigs.FindAll(c => c.Item == "彩色计数器")))
                    {
                        long colour_counter = DataFunction.ConvertToInt64(GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Counter_num).FirstOrDefault()?.Value);
                        if (colour_counter > 0)
                        {
                            counter.colour_counter = colour_counter;
                        }
                    }
                    else if (DataFunction.IsMateValue(item.Value, MateValueConfigs.FindAll(c => c.Item == "第五色计数器")))
                    {
                        long fifth_counter = DataFunction.ConvertToInt64(GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Counter_num).FirstOrDefault()?.Value);
                        if (fifth_counter > 0)
                        {
                            counter.fifth_counter = fifth_counter;
                        }
                    }
                }
                // Only missing black and colour counters are logged; a zero fifth counter passes
                // without a log entry.
                if (counter.black_white_counter == 0)
                {
                    LogHelper.WriteLog("彩机查询不到黑白计数器：" + JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                }
                if (counter.colour_counter == 0)
                {
                    LogHelper.WriteLog("彩机查询不到彩色计数器：" + JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                }
            }
            return counter;
        }

        /// <summary>
        /// The single colour counter is copied into the cyan, magenta and yellow fields, so all
        /// three report the same number; reportTime is local time as yyyy-MM-dd HH:mm:ss. A failed
        /// upload is only logged and not retried here.
        /// </summary>
        public override void UploadCounter(MachineConfig machineConfig)
        {
            SendDateReportData sendDateReportData = new SendDateReportData
            {
                deviceGroupId = machineConfig.MachineNo,
                customerId = machineConfig.CustomerId,
                reportTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            Counter counter = GetCounter(machineConfig);
            sendDateReportData.blackWhiteCounter = counter.black_white_counter;
            sendDateReportData.cyanCounter = counter.colour_counter;
            sendDateReportData.magentaCounter = counter.colour_counter;
            sendDateReportData.yellowCounter = counter.colour_counter;
            sendDateReportData.fifthCounter = counter.fifth_counter;
            ExecuteResult executeResult = UploadHttpData.SendDateReport(sendDateReportData);
            if (!executeResult.IsOk)
            {
                LogHelper.WriteLog("上报机器计数器数据失败：" + executeResult.Message + " 机器数据：" + JsonConvert.SerializeObject(machineConfig), false, null);
            }
        }

        /// <summary>
        /// Rows from the Exception OID become SendFaultCode objects keyed by description plus
        /// numCode. This machine's entries in the shared sent list are dropped when their fault is
        /// no longer present; then only current faults absent from that list are sent, and each
        /// successful send is added. A failed send is not recorded, so the next call tries it
        /// again.
        /// </summary>
        public override void UploadException(MachineConfig machineConfig)
        {
            List<TableData> tableDatas = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Exception);

            if (tableDatas != null && tableDatas.Count > 0)
            {
                // machineState stays null when the state OID returns no rows; otherwise it is the
                // largest value, e.g. rows "3" and "5" give 5.
                int? machineState = null;
                List<TableData> machineStateData = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineState);
                if (machineStateData.Count > 0)
                {
                    machineState = machineStateData.Max(c => Convert.ToInt32(c.Value));
                }

                List<SendFaultCode> currentFaultCodes = new List<SendFaultCode>();
                foreach (var item in tableDatas)
                {
                    SendFaultCode sendFaultCode = new SendFaultCode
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
                        numCode = "",
                    };
                    // GetNumCode puts each row into the jam or the state category, and
                    // CheckNumData drops numCodes configured to be ignored for this model.
                    GetNumCode(sendFaultCode, item);
                    if (CheckNumData(sendFaultCode))
                        currentFaultCodes.Add(sendFaultCode);
                }

                // The list is created on first use and lives on ReadConfig, so entries from all
                // machines share it; every filter below therefore restricts itself to
                // deviceGroupId equal to MachineNo.
                if (ReadConfig.hasSendFaultCodes == null)
                {
                    ReadConfig.hasSendFaultCodes = new List<SendFaultCode>();
                }

                // Pruning runs before selection so that a cleared fault is forgotten; if it comes
                // back on a later call, it no longer matches and is reported again. Keys join
                // description and numCode, e.g. jam "卡纸" with numCode "12" gives "卡纸12".
                ReadConfig.hasSendFaultCodes.RemoveAll(c => !string.IsNullOrEmpty(c.jamDescribe) && c.deviceGroupId == machineConfig.MachineNo && !currentFaultCodes.Where(x => !string.IsNullOrEmpty(x.jamDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.jamDescribe + x.numCode).Contains(c.jamDescribe + c.numCode));
                // GetNumCode never sets scCode, so currentFaultCodes has no entry with a non-empty
                // scCode. This pass removes any such entries of this machine from the list, and
                // the scCode selection below adds nothing.
                ReadConfig.hasSendFaultCodes.RemoveAll(c => !string.IsNullOrEmpty(c.scCode) && c.deviceGroupId == machineConfig.MachineNo && !currentFaultCodes.Where(x => !string.IsNullOrEmpty(x.scCode) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.scCode + x.numCode).Contains(c.scCode + c.numCode));
                ReadConfig.hasSendFaultCodes.RemoveAll(c => !string.IsNullOrEmpty(c.stateDescribe) && c.deviceGroupId == machineConfig.MachineNo && !currentFaultCodes.Where(x => !string.IsNullOrEmpty(x.stateDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.stateDescribe + x.numCode).Contains(c.stateDescribe + c.numCode));

                List<SendFaultCode> sendFaultCodes = new List<SendFaultCode>();
                // A fault whose description ends up empty falls into none of the three selections
                // and is never sent, e.g. a non-jam value "{5}" leaves stateDescribe empty.
                sendFaultCodes.AddRange(currentFaultCodes.Where(c => !string.IsNullOrEmpty(c.jamDescribe) && c.deviceGroupId == machineConfig.MachineNo && !ReadConfig.hasSendFaultCodes.Where(x => !string.IsNullOrEmpty(x.jamDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.jamDescribe + x.numCode).Contains(c.jamDescribe + c.numCode)).ToList());
                sendFaultCodes.AddRange(currentFaultCodes.Where(c => !string.IsNullOrEmpty(c.scCode) && c.deviceGroupId == machineConfig.MachineNo && !ReadConfig.hasSendFaultCodes.Where(x => !string.IsNullOrEmpty(x.scCode) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.scCode + x.numCode).Contains(c.scCode + c.numCode)).ToList());
                sendFaultCodes.AddRange(currentFaultCodes.Where(c => !string.IsNullOrEmpty(c.stateDescribe) && c.deviceGroupId == machineConfig.MachineNo && !ReadConfig.hasSendFaultCodes.Where(x => !string.IsNullOrEmpty(x.stateDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.stateDescribe + x.numCode).Contains(c.stateDescribe + c.numCode)).ToList());

                // Counters are read only when there is something to send, and the same snapshot is
                // attached to every fault in this batch, with the colour counter copied into cyan,
                // magenta and yellow.
                if (sendFaultCodes.Count > 0)
                {
                    Counter counter = GetCounter(machineConfig);
                    foreach (var item in sendFaultCodes)
                    {
                        item.blackWhiteCounter = counter.black_white_counter;
                        item.cyanCounter = counter.colour_counter;
                        item.magentaCounter = counter.colour_counter;
                        item.yellowCounter = counter.colour_counter;
                        item.fifthCounter = counter.fifth_counter;
                        ExecuteResult executeResult = UploadHttpData.SendFaultCode(item);
                        if (executeResult.IsOk)
                        {
                            ReadConfig.hasSendFaultCodes.Add(item);
                        }
                        else
                        {
                            LogHelper.WriteLog("上报机器异常数据失败：" + executeResult.Message + " 机器数据：" + JsonConvert.SerializeObject(machineConfig), false, null);
                        }
                    }
                }
            }
            else
            {
                // With no exception rows at all, every remembered fault of this machine is
                // forgotten, so any of them is reported again when it reappears.
                ReadConfig.hasSendFaultCodes?.RemoveAll(c => c.deviceGroupId.Equals(machineConfig.MachineNo));
            }
        }

        /// <summary>
        /// Sends one record per toner bottle row. The counters are read once up front. Each record
        /// carries the bottle name from the row's Value and a level read from Powder_Num under the
        /// row's OID.
        /// </summary>
        public override void UploadPowder(MachineConfig machineConfig)
        {
            Counter counter = GetCounter(machineConfig);
            List<TableData> tableDatas = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Powder_Bottle);
            if (tableDatas == null || tableDatas.Count == 0)
            {
                LogHelper.WriteLog("机器查询不到粉瓶配置：" + JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                return;
            }
            // The bottle list is queried a second time here instead of reusing tableDatas, so the
            // loop walks whatever this second lookup returns.
            foreach (var item in GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Powder_Bottle))
            {
                SendPowderData sendPowderData = new SendPowderData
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
                sendPowderData.toneyNum = DataFunction.ConvertToInt64(GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Powder_Num).FirstOrDefault()?.Value);
                // Black-and-white machines always attach the black counter. On other machines a
                // "黑色粉瓶" match uses the black counter and a "第五色粉瓶" match the fifth counter; every
                // other bottle gets the shared colour counter.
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
                ExecuteResult executeResult = UploadHttpData.SendPowerData(sendPowderData);
                if (!executeResult.IsOk)
                {
                    LogHelper.WriteLog("上报机器粉量数据失败：" + executeResult.Message + " 机器数据：" + JsonConvert.SerializeObject(machineConfig), false, null);
                }
            }
        }

        /// <summary>
        /// 获取卡纸数据中的数字
        /// </summary>
        /// <param name="sendFaultCode"></param>
        /// <param name="exceptionData"></param>
        public void GetNumCode(SendFaultCode sendFaultCode, TableData exceptionData)
        {
            // Values containing "卡纸" fill jamDescribe, and all others fill stateDescribe. After
            // splitting on both brace characters, the second segment becomes numCode, and its
            // braced form is removed from the description. For example, "卡纸{12}" splits into "卡纸",
            // "12", "", giving numCode "12" and jamDescribe "卡纸". Without braces numCode stays
            // empty and the value is kept whole, unless it contains "{}".
            if (exceptionData.Value.Contains("卡纸"))
            {
                string[] strArray = exceptionData.Value.Split(new char[] { '{', '}' });
                if (strArray.Length > 1)
                {
                    sendFaultCode.numCode = strArray[1];
                }
                sendFaultCode.jamDescribe = exceptionData.Value.Replace("{" + sendFaultCode.numCode + "}", "");
            }
            else
            {
                string[] strArray = exceptionData.Value.Split(new char[] { '{', '}' });
                if (strArray.Length > 1)
                {
                    sendFaultCode.numCode = strArray[1];

                }
                sendFaultCode.stateDescribe = exceptionData.Value.Replace("{" + sendFaultCode.numCode + "}", "");
            }

        }

        /// <summary>
        /// Returns false, suppressing the fault, when its numCode is listed with state "是". Rows
        /// whose series, split on '/', contains kernelType take priority; e.g. series "A/B" applies
        /// to kernelType "B". When at least one such row exists, only those rows decide, so a
        /// listing in any other row is ignored. When none exists, the whole FindNumDatas list is
        /// searched.
        /// </summary>
        private bool CheckNumData(SendFaultCode sendFaultCode)
        {
            List<FindNumData> findNumDatasBySeries = FindNumDatas.Where(c => c.series.Split('/').Where(x => !string.IsNullOrEmpty(x)).Contains(sendFaultCode.kernelType)).ToList();
            if (findNumDatasBySeries.Count > 0) // 优先处理系列配置
            {
                if (findNumDatasBySeries.Any(c => c.numCode == sendFaultCode.numCode && c.state == "是"))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else// 通用配置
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
