/*
 * Queries a networked printer through configured OIDs and reports its state to a server. GetMode
 * sets machineConfig.Mode, GetColor classifies the device as colour or mono, and GetCounter reads
 * the page counters by branching on that ColourType. GetCounter therefore only returns readings
 * after ColourType has been set, which GetMachineMsg does but UploadMachineMsg does not. The
 * upload methods build request objects and send them through UploadHttpData, logging failures
 * without retrying. UploadException also keeps the static ReadConfig.hasSendFaultCodes list,
 * shared across calls and machines, so a fault is reported once while it persists and again after
 * it clears and returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonUtils;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace CommonUtils.BrandObject
{
    /// <summary>
    /// Brand handler whose overrides all take one MachineConfig, read from and write back into it,
    /// and use the OID set in ReadConfig.printerOidConfigs.
    /// </summary>
    public class XEROXObject : BaseObject
    {
        /// <summary>
        /// 获取机器信息
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void GetMachineMsg(MachineConfig machineConfig)
        {
            // Mode is resolved first and stored on machineConfig; UploadException later copies it
            // into kernelType, which CheckNumData matches against series lists.
            GetMode(machineConfig);

            // FirstOrDefault()?.Value yields null when the query returns no rows; when several
            // rows come back only the first is used.
            machineConfig.MachineSn = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineSn).FirstOrDefault()?.Value;
            machineConfig.Speed = DataFunction.ConvertToInt(GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Speed).FirstOrDefault()?.Value);
            machineConfig.DevOid = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.DevOid).FirstOrDefault()?.Value;
            // ColourType must be assigned before the GetCounter call below, because GetCounter
            // picks its branch from this field.
            machineConfig.ColourType = GetColor(machineConfig);
            // Any value other than Color is labelled as a mono machine.
            machineConfig.ColourTypeStr = machineConfig.ColourType == (int)MachineColourType.Color ? "彩机" : "黑白机";
            Counter counter = GetCounter(machineConfig);
            machineConfig.black_white_counter = counter.black_white_counter;
            machineConfig.colour_counter = counter.colour_counter;
        }
        /// <summary>
        /// 获取机器彩机还是黑白机
        /// </summary>
        /// <returns></returns>
        private static int GetColor(MachineConfig machineConfig)
        {
            // Scans every Counter_content row and returns Color as soon as one value matches a
            // pattern whose Item is 彩色计数器; an empty list or no match gives WhiteAndBlack.
            List<TableData> listData = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_content);
            List<string> listOidValue = listData.Select(c => c.Value).ToList();
            foreach (string value in listOidValue)
            {
                if (DataFunction.IsMateValue(value, MateValueConfigs.FindAll(c => c.Item == "彩色计数器"))) return (int)MachineColourType.Color;
            }
            return (int)MachineColourType.WhiteAndBlack;
        }
        /// <summary>
        /// 上报机器基础数据
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void UploadMachineMsg(MachineConfig machineConfig)
        {
            // Fills only Mode, MachineSn, Speed and DevOid; ColourType and the counters keep
            // whatever values they had before.
            GetMode(machineConfig);
            machineConfig.MachineSn = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineSn).FirstOrDefault()?.Value;
            machineConfig.Speed = DataFunction.ConvertToInt(GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Speed).FirstOrDefault()?.Value);
            machineConfig.DevOid = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.DevOid).FirstOrDefault()?.Value;
        }

        /// <summary>
        /// 获取机器计数器
        /// </summary>
        /// <param name="machineConfig"></param>
        public override Counter GetCounter(MachineConfig machineConfig)
        {
            // Fields that no matching row fills keep the Counter's initial values, and callers
            // compare them with 0 to spot missing readings.
            Counter counter = new Counter();
            // If ColourType is neither WhiteAndBlack nor Color, both branches are skipped and the
            // untouched Counter is returned.
            if (machineConfig.ColourType == (int)MachineColourType.WhiteAndBlack)
            {
                List<TableData> listData = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_content);
                foreach (var item in listData)
                {
                    // A matching row's Oid is combined with the Counter_num OID to read the count
                    // for that row; when several rows match, the last positive reading wins.
                    if (DataFunction.IsMateValue(item.Value, MateValueConfigs.FindAll(c => c.Item == "黑白机-计数器")))
                    {
                        var num = DataFunction.ConvertToInt64(GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Counter_num).FirstOrDefault()?.Value);
                        // Zero or negative readings are skipped, so they never overwrite a
                        // positive value found on an earlier row.
                        if (num > 0)
                        {
                            counter.black_white_counter = num;
                        }
                    }
                }
                if (counter.black_white_counter == 0)
                {
                    // Fallback OID used only when the table gave no positive count; its value is
                    // stored even when it is 0.
                    var num = DataFunction.ConvertToInt64(GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_blackMachine).FirstOrDefault()?.Value);
                    counter.black_white_counter = num;
                }
                if (counter.black_white_counter == 0)
                {
                    // Still zero after both sources, so the whole config is serialized into the
                    // log.
                    LogHelper.WriteLog($"黑白机查询不到计数器：{JsonConvert.SerializeObject(machineConfig)}", true, machineConfig);
                }
            }
            else if (machineConfig.ColourType == (int)MachineColourType.Color)
            {
                List<TableData> listData = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_content);
                foreach (var item in listData)
                {
                    // Each row is tested against the black, colour and fifth-colour patterns in
                    // that order, so a row matching the black pattern is never counted as colour.
                    // Example: a row matching 黑白计数器 reading 1200 and one matching 彩色计数器 reading
                    // 800 give black_white_counter 1200 and colour_counter 800.
                    if (DataFunction.IsMateValue(item.Value, MateValueConfigs.FindAll(c => c.Item == "黑白计数器")))
                    {
                        var num = DataFunction.ConvertToInt64(GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Counter_num).FirstOrDefault()?.Value);
                        if (num > 0)
                        {
                            counter.black_white_counter = num;
                        }
                    }
                    else if (DataFunction.IsMateValue(item.Value, MateValueConfigs.FindAll(c => c.Item == "彩色计数器")))
                    {
                        var num = DataFunction.ConvertToInt64(GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Counter_num).FirstOrDefault()?.Value);
                        if (num > 0)
                        {
                            counter.colour_counter = num;
                        }
                    }
                    else if (DataFunction.IsMateValue(item.Value, MateValueConfigs.FindAll(c => c.Item == "第五色计数器")))
                    {
                        var num = DataFunction.ConvertToInt64(GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Counter_num).FirstOrDefault()?.Value);
                        if (num > 0)
                        {
                            counter.fifth_counter = num;
                        }
                    }
                }
                // Colour machines have no fallback OID, and a missing fifth-colour counter is not
                // logged.
                if (counter.black_white_counter == 0)
                {
                    LogHelper.WriteLog($"彩机查询不到黑白计数器：{JsonConvert.SerializeObject(machineConfig)}", true, machineConfig);
                }
                if (counter.colour_counter == 0)
                {
                    LogHelper.WriteLog($"彩机查询不到彩色计数器：{JsonConvert.SerializeObject(machineConfig)}", true, machineConfig);
                }
            }
            return counter;
        }
        /// <summary>
        /// 上报机器计数器
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void UploadCounter(MachineConfig machineConfig)
        {
            // reportTime uses the local clock in yyyy-MM-dd HH:mm:ss form.
            SendDateReportData sendDateReportData = new SendDateReportData
            {
                deviceGroupId = machineConfig.MachineNo,
                customerId = machineConfig.CustomerId,
                reportTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            // Relies on machineConfig.ColourType having been set by an earlier GetMachineMsg;
            // otherwise the report carries unfilled counters.
            var counter = GetCounter(machineConfig);
            sendDateReportData.blackWhiteCounter = counter.black_white_counter;
            // The device gives one combined colour total, so the same number is sent as cyan,
            // magenta and yellow.
            sendDateReportData.cyanCounter = counter.colour_counter;
            sendDateReportData.magentaCounter = counter.colour_counter;
            sendDateReportData.yellowCounter = counter.colour_counter;
            sendDateReportData.fifthCounter = counter.fifth_counter;
            // 数据上报
            var httpRes = UploadHttpData.SendDateReport(sendDateReportData);
            // A failed send is only logged; the counters are read again on the next call.
            if (!httpRes.IsOk)
            {
                LogHelper.WriteLog("上报机器计数器数据失败：" + httpRes.Message + " 机器数据：" + JsonConvert.SerializeObject(machineConfig), false, null);
            }
        }
        /// <summary>
        /// 上报机器异常错误数据
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void UploadException(MachineConfig machineConfig)
        {
            // Each returned row is one active fault text for this machine.
            List<TableData> exceptionData = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Exception);
            // With no fault rows the else branch drops this machine's cached faults instead.
            if (exceptionData != null && exceptionData.Count > 0)
            {
                int? machineStatus = null;
                //获取机器状态
                List<TableData> stateDatas = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineState);
                if (stateDatas.Count > 0)
                {
                    // Uses the highest numeric state across all rows; machineStatus stays null
                    // when no state rows come back, and every fault built below shares it.
                    machineStatus = stateDatas.Max(c => Convert.ToInt32(c.Value));
                }
                List<SendFaultCode> currentFaultCodes = new List<SendFaultCode>();
                foreach (TableData item in exceptionData)
                {
                    // Unused text fields start as empty strings so the IsNullOrEmpty filters below
                    // treat them as absent. GetNumCode fills only numCode, scCode and
                    // stateDescribe, so faults built here never carry jamDescribe.
                    SendFaultCode sendFaultCode = new SendFaultCode()
                    {
                        kernelBrand = machineConfig.Brand,
                        kernelType = machineConfig.Mode,
                        deviceGroupId = machineConfig.MachineNo,
                        customerId = machineConfig.CustomerId,
                        reportTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        machineStateCode = machineStatus,
                        scCode = "",
                        jam_code = "",
                        stateDescribe = "",
                        sc_describe = "",
                        jamDescribe = "",
                        numCode = ""
                    };
                    // Parses the row text into code and description, then CheckNumData drops codes
                    // marked to be suppressed for this model.
                    GetNumCode(sendFaultCode, item);
                    if (CheckNumData(sendFaultCode)) currentFaultCodes.Add(sendFaultCode);

                }
                // The cache is static and shared by every machine, so it is created lazily on
                // first use.
                if (ReadConfig.hasSendFaultCodes == null)
                {
                    ReadConfig.hasSendFaultCodes = new List<SendFaultCode>();
                }
                //清空错误历史数据
                ReadConfig.hasSendFaultCodes.RemoveAll(c => !string.IsNullOrEmpty(c.jamDescribe) && c.deviceGroupId == machineConfig.MachineNo && !currentFaultCodes.Where(x => !string.IsNullOrEmpty(x.jamDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.jamDescribe + x.numCode).Contains(c.jamDescribe + c.numCode));
                ReadConfig.hasSendFaultCodes.RemoveAll(c => !string.IsNullOrEmpty(c.scCode) && c.deviceGroupId == machineConfig.MachineNo && !currentFaultCodes.Where(x => !string.IsNullOrEmpty(x.scCode) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.scCode + x.numCode).Contains(c.scCode + c.numCode));
                ReadConfig.hasSendFaultCodes.RemoveAll(c => !string.IsNullOrEmpty(c.stateDescribe) && c.deviceGroupId == machineConfig.MachineNo && !currentFaultCodes.Where(x => !string.IsNullOrEmpty(x.stateDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.stateDescribe + x.numCode).Contains(c.stateDescribe + c.numCode));
                //过滤已经上报过的数据
                List<SendFaultCode> SendDatas = new List<SendFaultCode>();
                // Picks current faults of each kind whose key is not yet cached. A numeric fault
                // has both scCode and stateDescribe set, so the same object can be added by two of
                // these lines.
                SendDatas.AddRange(currentFaultCodes.Where(c => !string.IsNullOrEmpty(c.jamDescribe) && c.deviceGroupId == machineConfig.MachineNo && !ReadConfig.hasSendFaultCodes.Where(x => !string.IsNullOrEmpty(x.jamDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.jamDescribe + x.numCode).Contains(c.jamDescribe + c.numCode)).ToList());
                SendDatas.AddRange(currentFaultCodes.Where(c => !string.IsNullOrEmpty(c.scCode) && c.deviceGroupId == machineConfig.MachineNo && !ReadConfig.hasSendFaultCodes.Where(x => !string.IsNullOrEmpty(x.scCode) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.scCode + x.numCode).Contains(c.scCode + c.numCode)).ToList());
                SendDatas.AddRange(currentFaultCodes.Where(c => !string.IsNullOrEmpty(c.stateDescribe) && c.deviceGroupId == machineConfig.MachineNo && !ReadConfig.hasSendFaultCodes.Where(x => !string.IsNullOrEmpty(x.stateDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.stateDescribe + x.numCode).Contains(c.stateDescribe + c.numCode)).ToList());
                if (SendDatas.Count > 0)
                {

                    // Counters are read once, and only when something new is to be sent, then
                    // copied onto every outgoing fault.
                    Counter counter = GetCounter(machineConfig);
                    // Distinct() removes repeated references to the same fault object added by the
                    // filters above.
                    foreach (SendFaultCode faultCode in SendDatas.Distinct())
                    {
                        faultCode.blackWhiteCounter = counter.black_white_counter;
                        faultCode.cyanCounter = counter.colour_counter;
                        faultCode.magentaCounter = counter.colour_counter;
                        faultCode.yellowCounter = counter.colour_counter;
                        faultCode.fifthCounter = counter.fifth_counter;
                        //上报
                        var httpRes = UploadHttpData.SendFaultCode(faultCode);
                        if (httpRes.IsOk)
                        {
                            // Only successful sends enter the cache, so a failed fault counts as
                            // new on the next call and is retried.
                            ReadConfig.hasSendFaultCodes.Add(faultCode);
                        }
                        else
                        {
                            LogHelper.WriteLog("上报机器异常数据失败：" + httpRes.Message + " 机器数据：" + JsonConvert.SerializeObject(machineConfig), false, null);
                        }
                    }
                }
            }
            else
            {
                // No active faults, so every cached entry for this machine is dropped and any
                // later fault is reported as new.
                ReadConfig.hasSendFaultCodes?.RemoveAll(c => c.deviceGroupId.Equals(machineConfig.MachineNo));//异常消除，清空该机器的历史异常缓存
            }

        }

        /// <summary>
        /// 上报机器粉瓶数据
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void UploadPowder(MachineConfig machineConfig)
        {
            // Counters are read once and shared by all toner bottles; like UploadCounter this
            // depends on ColourType being set beforehand.
            Counter counter = GetCounter(machineConfig);
            List<TableData> listData = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Powder_Bottle);
            if (listData == null || listData.Count == 0)
            {
                LogHelper.WriteLog($"机器查询不到粉瓶配置：{JsonConvert.SerializeObject(machineConfig)}", true, machineConfig);
            }
            else
            {
                // Sends one report per bottle row, and a failed send does not stop the remaining
                // bottles.
                foreach (TableData item in GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Powder_Bottle))
                {
                    SendPowderData powderData = new SendPowderData()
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
                    // The bottle's row text doubles as its name and as the input for the black and
                    // fifth-colour pattern checks below.
                    powderData.toneybottleName = item.Value;
                    // The bottle row's Oid is combined with Powder_Num and Powder_Total to read
                    // the remaining and total amounts for that bottle.
                    var valnum = DataFunction.ConvertToInt64(GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Powder_Num).FirstOrDefault()?.Value);// 剩余值
                    var valtotal = DataFunction.ConvertToInt64(GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Powder_Total).FirstOrDefault()?.Value);// 总数值
                    // With both values positive, the level becomes a whole percentage. Example:
                    // 3000 remaining of 12000 gives ratio 0.25, formatted as 25% and stored as 25.
                    // Otherwise the remaining value is sent unchanged, e.g. total 0 and remaining
                    // 40 gives 40.
                    if (valtotal > 0 && valnum > 0)
                    {
                        double ratio = (double)valnum / valtotal;
                        powderData.toneyNum = DataFunction.ConvertToInt64(ratio.ToString("0%").Replace("%", ""));// 剩余值

                    }
                    else
                    {
                        powderData.toneyNum = valnum;
                    }
                    // Mono machines attach the black-and-white counter to every bottle.
                    if (machineConfig.ColourType == (int)MachineColourType.WhiteAndBlack)
                    {
                        powderData.counter = counter.black_white_counter;
                    }
                    else
                    {
                        // On colour machines, black bottles get the black-and-white counter,
                        // fifth-colour bottles the fifth counter, and any other bottle the
                        // combined colour counter.
                        if (DataFunction.IsMateValue(item.Value, MateValueConfigs.FindAll(c => c.Item == "黑色粉瓶")))
                        {
                            powderData.counter = counter.black_white_counter;
                        }
                        else if (DataFunction.IsMateValue(item.Value, MateValueConfigs.FindAll(c => c.Item == "第五色粉瓶")))
                        {
                            powderData.counter = counter.fifth_counter;
                        }
                        else
                        {
                            powderData.counter = counter.colour_counter;
                        }
                    }
                    // 数据上报
                    var httpRes = UploadHttpData.SendPowerData(powderData);
                    if (!httpRes.IsOk)
                    {
                        LogHelper.WriteLog("上报机器粉量数据失败：" + httpRes.Message + " 机器数据：" + JsonConvert.SerializeObject(machineConfig), false, null);
                    }
                }
            }

        }

        /// <summary>
        /// Splits the fault text on single spaces. A first token made only of digits and hyphens
        /// becomes both numCode and scCode, and the rest becomes stateDescribe. Example: 077-900
        /// Paper jam gives numCode 077-900 and stateDescribe Paper jam. Any other text stays whole
        /// in stateDescribe with empty codes; an empty value also takes this path, because the
        /// pattern needs at least one character.
        /// </summary>
        public void GetNumCode(SendFaultCode sendFaultCode, TableData exceptionData)
        {
            string[] values = exceptionData.Value.Split(' ');
            string pattern = @"^[0-9-]+$";
            Regex regExp = new Regex(pattern);
            Match match = regExp.Match(values[0]);
            if (match.Success)
            {
                sendFaultCode.numCode = values[0];
                sendFaultCode.scCode = values[0];
                // Replace removes every occurrence of the token followed by a space, not only the
                // leading one; a text holding just the code has no trailing space, so
                // stateDescribe ends up equal to the code.
                sendFaultCode.stateDescribe = exceptionData.Value.Replace(sendFaultCode.numCode + " ", "");
            }
            else
            {
                sendFaultCode.numCode = "";
                sendFaultCode.scCode = "";
                sendFaultCode.stateDescribe = exceptionData.Value;
            }
        }

        /// <summary>
        /// Returns false to suppress a fault. When any FindNumDatas entry lists this kernelType
        /// among its slash-separated series, only those entries are checked; otherwise every entry
        /// is. Example: series A/B, kernelType B, numCode 077-900 and state 是 suppresses fault
        /// 077-900 for model B. Faults with an empty numCode match entries whose numCode is also
        /// empty.
        /// </summary>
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

        /// <summary>
        /// 获取机器机型
        /// </summary>
        /// <param name="machineConfig"></param>
        /// <returns></returns>
        private static void GetMode(MachineConfig machineConfig)
        {
            // Reads the combined brand and model text through the Xerox-specific getter before
            // falling back to the plain Mode OID.
            string value = GetValueByOid.GetValue_XeBrandAndMode(machineConfig, ReadConfig.printerOidConfigs.BrandAndMode).FirstOrDefault()?.Value;
            if (!string.IsNullOrEmpty(value))
            {
                // Case-sensitive, lazy capture of the text between Xerox and the first following
                // space-with; for example Xerox ABC with X yields ABC.
                string pattern = @"Xerox\s(.*?)\swith";
                Regex regExp = new Regex(pattern);
                Match match = regExp.Match(value);
                if (match.Success)
                {
                    string extractedString = match.Groups[1].Value;
                    machineConfig.Mode = extractedString;
                    Console.WriteLine(extractedString);
                }
                else
                {
                    Console.WriteLine("未找到匹配项");
                }
            }
            // The fallback runs only when Mode is still empty, so a Mode left over from an earlier
            // call is kept when the regex finds nothing.
            if (string.IsNullOrEmpty(machineConfig.Mode))
            {
                machineConfig.Mode = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Mode).FirstOrDefault()?.Value;
            }
        }
    }
}
