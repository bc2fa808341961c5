/*
 * Reads one printer's model, serial, speed, colour type and counters through OID lookups, then
 * reports counters, faults and toner levels through UploadHttpData. GetMode fills
 * machineConfig.Mode from a combined brand-and-model string before anything else. GetCounter
 * branches on machineConfig.ColourType, which GetMachineMsg sets through GetColor before counting,
 * so that call order matters. Counter and toner rows are told apart by matching their text against
 * MateValueConfigs patterns, and each row's number is read from a second OID built from the row's
 * own OID. Fault reporting keeps the static ReadConfig.hasSendFaultCodes list across calls so that
 * a fault which persists is sent only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace CommonUtils.BrandObject
{
    /// <summary>
    /// Each override works on the passed MachineConfig, either writing results into it or sending
    /// them through UploadHttpData; failed uploads are logged rather than thrown.
    /// </summary>
    public class XEROX2Object : BaseObject
    {
        /// <summary>
        /// 获取机器信息
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void GetMachineMsg(MachineConfig machineConfig)
        {
            // The model is resolved first; GetMode falls back to the plain model OID when the
            // combined string is empty.
            GetMode(machineConfig);
            machineConfig.MachineSn = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineSn)?.FirstOrDefault()?.Value;
            // A missing row leaves the null-conditional chain null, so Speed becomes 0 instead of
            // failing.
            machineConfig.Speed = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Speed)?.FirstOrDefault()?.Value.ConvertToInt() ?? 0;
            machineConfig.DevOid = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.DevOid)?.FirstOrDefault()?.Value;
            // ColourType must be set here, before GetCounter, because GetCounter branches on it
            // and returns an all-zero Counter for any other value.
            machineConfig.ColourType = GetColor(machineConfig);
            machineConfig.ColourTypeStr = machineConfig.ColourType == (int)MachineColourType.Color ? "彩机" : "黑白机";
            var counter = GetCounter(machineConfig);
            machineConfig.black_white_counter = counter.black_white_counter;
            machineConfig.colour_counter = counter.colour_counter;
        }

        private static int GetColor(MachineConfig machineConfig)
        {
            // Every counter-content row is scanned, and a single row matching a colour-counter
            // pattern is enough to class the machine as colour.
            List<TableData> contents = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_content);
            List<string> values = contents.Select(c => c.Value).ToList();
            foreach (string value in values)
            {
                if (value.IsMateValue(MateValueConfigs.FindAll(c => c.Item == "彩色计数器")))
                {
                    return (int)MachineColourType.Color;
                }
            }
            // Reached when no row matches, including an empty table, so a machine whose counter
            // names are not recognised defaults to black-and-white.
            return (int)MachineColourType.WhiteAndBlack;
        }
        /// <summary>
        /// 上传机器信息
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void UploadMachineMsg(MachineConfig machineConfig)
        {
            GetMode(machineConfig);
            // A missing model is only logged, and the serial, speed and device OID are still read.
            // Unlike GetMachineMsg, this does not set ColourType or the counters.
            if (string.IsNullOrEmpty(machineConfig.Mode))
            {
                LogHelper.WriteLog("查询不到型号：" + JsonConvert.SerializeObject(machineConfig));
            }
            machineConfig.MachineSn = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineSn)?.FirstOrDefault()?.Value;
            machineConfig.Speed = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Speed)?.FirstOrDefault()?.Value.ConvertToInt() ?? 0;
            machineConfig.DevOid = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.DevOid)?.FirstOrDefault()?.Value;
        }
        /// <summary>
        /// 获取计数器
        /// </summary>
        /// <param name="machineConfig"></param>
        /// <returns></returns>
        public override Counter GetCounter(MachineConfig machineConfig)
        {
            // All fields start at zero, and zero is treated throughout as "not found".
            Counter result = new Counter();
            //黑白 机
            if (machineConfig.ColourType == (int)MachineColourType.WhiteAndBlack)
            {
                var content = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_content);
                foreach (TableData item in content)
                {
                    // Only rows matching a black-and-white-machine counter pattern are read. If
                    // several match, the last positive value wins because each one overwrites the
                    // previous.
                    if (item.Value.IsMateValue(MateValueConfigs.FindAll(c => c.Item == "黑白机-计数器")))
                    {
                        // The count sits under a second OID built from this row's OID and
                        // Counter_num, so each number belongs to the row that named it.
                        var counter_num = GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Counter_num)?.FirstOrDefault()?.Value;
                        long value = counter_num.ConvertToInt64();
                        // Zero or unparsable counts do not overwrite a value already found.
                        if (value > 0)
                        {
                            result.black_white_counter = value;
                        }
                    }
                }
                // Falls back to a dedicated black-and-white-machine counter OID when no named row
                // gave a positive count.
                if (result.black_white_counter == 0)
                {
                    var counter_blackMachine = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_blackMachine)?.FirstOrDefault()?.Value;
                    long value = counter_blackMachine.ConvertToInt64();
                    result.black_white_counter = value;
                }
                if (result.black_white_counter == 0)
                {
                    // Still zero after both sources: the zero is logged and returned as is.
                    LogHelper.WriteLog("黑白机查询不到计数器：" + JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                }
            }
            //彩机
            else if (machineConfig.ColourType == (int)MachineColourType.Color)
            {
                var content = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_content);
                foreach (var item in content)
                {
                    // The three patterns are tried in order, so a row matching both the
                    // black-and-white and the colour pattern counts only as black-and-white.
                    if (item.Value.IsMateValue(MateValueConfigs.FindAll(c => c.Item == "黑白计数器")))
                    {
                        var counter_num = GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Counter_num)?.FirstOrDefault()?.Value;
                        long value = counter_num.ConvertToInt64();
                        if (value > 0)
                        {
                            result.black_white_counter = value;
                        }
                    }
                    else if (item.Value.IsMateValue(MateValueConfigs.FindAll(c => c.Item == "彩色计数器")))
                    {
                        var counter_num = GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Counter_num)?.FirstOrDefault()?.Value;
                        long value = counter_num.ConvertToInt64();
                        if (value > 0)
                        {
                            result.colour_counter = value;
                        }
                    }
                    else if (item.Value.IsMateValue(MateValueConfigs.FindAll(c => c.Item == "第五色计数器")))
                    {
                        var counter_num = GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Counter_num)?.FirstOrDefault()?.Value;
                        long value = counter_num.ConvertToInt64();
                        if (value > 0)
                        {
                            result.fifth_counter = value;
                        }
                    }
                }
                // Missing black-and-white or colour counts are logged, but the zeros are still
                // returned; a missing fifth-colour count is accepted without logging.
                if (result.black_white_counter == 0)
                {
                    LogHelper.WriteLog("彩机查询不到黑白计数器：" + JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                }
                if (result.colour_counter == 0)
                {
                    LogHelper.WriteLog("彩机查询不到彩色计数器：" + JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                }
                if (result.fifth_counter == 0)
                {
                    //第五色计数器 没有采集到不处理
                }
            }
            return result;
        }
        /// <summary>
        /// 上传计数器
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void UploadCounter(MachineConfig machineConfig)
        {
            // The timestamp uses local time in the 24-hour "yyyy-MM-dd HH:mm:ss" form, as in the
            // other payloads here.
            SendDateReportData sendDateReportData = new SendDateReportData
            {
                deviceGroupId = machineConfig.MachineNo,
                customerId = machineConfig.CustomerId,
                reportTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            };
            // Counts are read fresh for this report, and GetCounter relies on ColourType already
            // being set on machineConfig.
            Counter counter = GetCounter(machineConfig);
            sendDateReportData.blackWhiteCounter = counter.black_white_counter;
            // Only one combined colour count is collected, so cyan, magenta and yellow all carry
            // the same value.
            sendDateReportData.cyanCounter = counter.colour_counter;
            sendDateReportData.magentaCounter = counter.colour_counter;
            sendDateReportData.yellowCounter = counter.colour_counter;
            sendDateReportData.fifthCounter = counter.fifth_counter;
            ExecuteResult rs = UploadHttpData.SendDateReport(sendDateReportData);
            if (!rs.IsOk)
            {
                LogHelper.WriteLog("上报机器计数器数据失败：" + rs.Message + " 机器数据：" + JsonConvert.SerializeObject(machineConfig));
            }
        }
        /// <summary>
        /// 上传异常数据
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void UploadException(MachineConfig machineConfig)
        {
            // Each exception row is one current fault. A null or empty result means none are
            // active and leads to the else branch, which clears this machine's history.
            var machine_exception_contents = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Exception);
            if (machine_exception_contents != null && machine_exception_contents.Count > 0)
            {
                var machine_state_contents = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineState);
                int? machineState = null;
                if (machine_state_contents.Count > 0)
                {
                    // The highest state code among the state rows is attached to every fault.
                    machineState = machine_state_contents.Max(c => Convert.ToInt32(c.Value));
                }
                List<SendFaultCode> currentFaultCodes = new List<SendFaultCode>();
                foreach (var exceptionitem in machine_exception_contents)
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
                    // Splits the fault text into a code and a description; see GetNumCode.
                    GetNumCode(sendFaultCode, exceptionitem);
                    // Faults whose code is marked to be ignored for this model are dropped before
                    // any history comparison.
                    if (CheckNumData(sendFaultCode)) currentFaultCodes.Add(sendFaultCode);
                }
                // The history list is shared by all machines and kept between calls, so it is
                // created on first use.
                if (ReadConfig.hasSendFaultCodes == null)
                {
                    ReadConfig.hasSendFaultCodes = new List<SendFaultCode>();
                }
                // These three removals drop this machine's history entries whose key (description
                // or code plus numCode) is no longer among the current faults, so a fault that
                // clears and later returns is reported again. For example, if history holds code X
                // and the current faults hold only Y, X is removed.
                ReadConfig.hasSendFaultCodes.RemoveAll(c => !string.IsNullOrEmpty(c.jamDescribe) && c.deviceGroupId == machineConfig.MachineNo && !currentFaultCodes.Where(x => !string.IsNullOrEmpty(x.jamDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.jamDescribe + x.numCode).Contains(c.jamDescribe + c.numCode));
                ReadConfig.hasSendFaultCodes.RemoveAll(c => !string.IsNullOrEmpty(c.scCode) && c.deviceGroupId == machineConfig.MachineNo && !currentFaultCodes.Where(x => !string.IsNullOrEmpty(x.scCode) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.scCode + x.numCode).Contains(c.scCode + c.numCode));
                ReadConfig.hasSendFaultCodes.RemoveAll(c => !string.IsNullOrEmpty(c.stateDescribe) && c.deviceGroupId == machineConfig.MachineNo && !currentFaultCodes.Where(x => !string.IsNullOrEmpty(x.stateDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.stateDescribe + x.numCode).Contains(c.stateDescribe + c.numCode));
                List<SendFaultCode> sendFaultCodes = new List<SendFaultCode>();
                // Only current faults whose key is not yet in the history are queued. The three
                // passes cover the jam, sc and state keys, and because GetNumCode fills both
                // scCode and stateDescribe, one fault can be queued twice.
                sendFaultCodes.AddRange(currentFaultCodes.Where(c => !string.IsNullOrEmpty(c.jamDescribe) && c.deviceGroupId == machineConfig.MachineNo && !ReadConfig.hasSendFaultCodes.Where(x => !string.IsNullOrEmpty(x.jamDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.jamDescribe + x.numCode).Contains(c.jamDescribe + c.numCode)).ToList());
                sendFaultCodes.AddRange(currentFaultCodes.Where(c => !string.IsNullOrEmpty(c.scCode) && c.deviceGroupId == machineConfig.MachineNo && !ReadConfig.hasSendFaultCodes.Where(x => !string.IsNullOrEmpty(x.scCode) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.scCode + x.numCode).Contains(c.scCode + c.numCode)).ToList());
                sendFaultCodes.AddRange(currentFaultCodes.Where(c => !string.IsNullOrEmpty(c.stateDescribe) && c.deviceGroupId == machineConfig.MachineNo && !ReadConfig.hasSendFaultCodes.Where(x => !string.IsNullOrEmpty(x.stateDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.stateDescribe + x.numCode).Contains(c.stateDescribe + c.numCode)).ToList());
                if (sendFaultCodes.Count > 0)
                {
                    // Counters are read once, only when something will be sent, and copied into
                    // every outgoing fault.
                    Counter counter = GetCounter(machineConfig);
                    // Distinct drops the repeats queued by more than one key pass, so each fault
                    // object is sent once.
                    foreach (var sendFaultCode in sendFaultCodes.Distinct())
                    {
                        sendFaultCode.blackWhiteCounter = counter.black_white_counter;
                        sendFaultCode.cyanCounter = counter.colour_counter;
                        sendFaultCode.magentaCounter = counter.colour_counter;
                        sendFaultCode.yellowCounter = counter.colour_counter;
                        sendFaultCode.fifthCounter = counter.fifth_counter;
                        ExecuteResult rs = UploadHttpData.SendFaultCode(sendFaultCode);
                        if (rs.IsOk)
                        {
                            // Only successful sends enter the history. A failed send stays out and
                            // is retried on the next call while the fault persists.
                            ReadConfig.hasSendFaultCodes.Add(sendFaultCode);
                        }
                        else
                        {
                            LogHelper.WriteLog("上报机器异常数据失败：" + rs.Message + " 机器数据：" + JsonConvert.SerializeObject(machineConfig));
                        }
                    }
                }
            }
            else
            {
                // With no active faults, all history for this machine is forgotten, so each fault
                // counts as new the next time it appears.
                ReadConfig.hasSendFaultCodes?.RemoveAll(c => c.deviceGroupId.Equals(machineConfig.MachineNo));
            }
        }
        /// <summary>
        /// 上传粉量数据
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void UploadPowder(MachineConfig machineConfig)
        {
            // Counters are read once before the bottle loop, and each bottle's counter field is
            // picked from them below.
            var counter = GetCounter(machineConfig);
            var powderBottles = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Powder_Bottle);
            if (powderBottles == null || powderBottles.Count == 0)
            {
                LogHelper.WriteLog("机器查询不到粉瓶配置：" + JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                return;
            }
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
                    cyanCounter = counter.colour_counter,
                };
                sendPowderData.toneybottleName = item.Value;
                // Level and capacity come from second OIDs built from the bottle row's OID, and
                // missing values become 0.
                long num = GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Powder_Num)?.FirstOrDefault()?.Value.ConvertToInt64() ?? 0;
                long total = GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Powder_Total)?.FirstOrDefault()?.Value.ConvertToInt64() ?? 0;
                // With both values positive, the level becomes a whole percentage. For example,
                // num 30 and total 120 give 0.25, which "0%" formats as "25%" and stripping turns
                // into 25; num 1 of total 3 gives "33%" and then 33.
                if (total > 0 && num > 0)
                {
                    double ratio = (double)num / total;
                    sendPowderData.toneyNum = ratio.ToString("0%").Replace("%", "").ConvertToInt64();
                }
                else
                {
                    // Without a usable total, the raw level is sent unchanged, including 0.
                    sendPowderData.toneyNum = num;
                }
                // On black-and-white machines every bottle takes the black-and-white count. Colour
                // machines pick by bottle name, and a bottle matching neither the black nor the
                // fifth-colour pattern gets the shared colour count.
                if (machineConfig.ColourType == (int)MachineColourType.WhiteAndBlack)
                {
                    sendPowderData.counter = counter.black_white_counter;
                }
                else
                {
                    if (item.Value.IsMateValue(MateValueConfigs.FindAll(c => c.Item == "黑色粉瓶")))
                    {
                        sendPowderData.counter = counter.black_white_counter;
                    }
                    else if (item.Value.IsMateValue(MateValueConfigs.FindAll(c => c.Item == "第五色粉瓶")))
                    {
                        sendPowderData.counter = counter.fifth_counter;
                    }
                    else
                    {
                        sendPowderData.counter = counter.colour_counter;
                    }
                }
                ExecuteResult rs = UploadHttpData.SendPowerData(sendPowderData);
                if (!rs.IsOk)
                {
                    LogHelper.WriteLog("上报机器粉量数据失败：" + rs.Message + " 机器数据：" + JsonConvert.SerializeObject(machineConfig));
                }
            }
        }
        /// <summary>
        /// 获取NumCode
        /// </summary>
        /// <param name="exceptionData"></param>
        public void GetNumCode(SendFaultCode sendFaultCode, TableData exceptionData)
        {
            // The text before the first space is the code and the rest is the description: "A1 low
            // toner" gives numCode and scCode "A1" and stateDescribe "low toner". Text without a
            // space yields the whole string for all three.
            string[] values = exceptionData.Value.Split(' ');
            sendFaultCode.numCode = values[0];
            sendFaultCode.scCode = values[0];
            // Replace removes every occurrence of the code followed by a space, not just the
            // leading one.
            sendFaultCode.stateDescribe = exceptionData.Value.Replace(sendFaultCode.numCode + " ", "");
        }
        /// <summary>
        /// 检查NumCode
        /// </summary>
        /// <param name="sendFaultCode"></param>
        /// <returns></returns>
        private bool CheckNumData(SendFaultCode sendFaultCode)
        {
            // series holds model names separated by slashes, with empty parts ignored, so "A/B/"
            // yields A and B. If any entries list this fault's model, only those are checked;
            // otherwise the whole list is searched regardless of model.
            var linkFindNumDatas = FindNumDatas.Where(c => c.series.Split('/').Where(x => !string.IsNullOrEmpty(x)).Contains(sendFaultCode.kernelType)).ToList();
            if (linkFindNumDatas.Count > 0)
            {
                // Returns false, meaning the fault is skipped, when a matching entry has this
                // numCode and state "是"; every other case keeps the fault.
                if (linkFindNumDatas.Any(c => c.numCode == sendFaultCode.numCode && c.state == "是"))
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
        /// 由于施乐2.0与施乐1.0的机型获取方式不一样，此方法专门获取机型
        /// </summary>
        /// <param name="machineConfig"></param>
        private static void GetMode(MachineConfig machineConfig)
        {
            // The combined brand-and-model string is read with its own lookup before the plain
            // model OID is tried.
            string brandAndMode = GetValueByOid.GetValue_XeBrandAndMode(machineConfig, ReadConfig.printerOidConfigs.BrandAndMode)?.FirstOrDefault()?.Value;
            if (!string.IsNullOrEmpty(brandAndMode))
            {
                // The lazy group captures the text between the brand word plus a space and the
                // first following " with", so a model name containing spaces is kept whole up to
                // that word.
                string pattern = @"Xerox\s(.*?)\swith";
                Regex regex = new Regex(pattern);
                var match = regex.Match(brandAndMode);
                // If the string is present but does not match, Mode keeps its previous value and
                // the plain model OID is not tried.
                if (match.Success)
                {
                    string mode = match.Groups[1].Value;
                    machineConfig.Mode = mode;
                    Console.WriteLine(mode);
                }
                else
                {
                    Console.WriteLine("未找到匹配项");
                }
            }
            else
            {
                // Used only when the combined string is empty or missing.
                machineConfig.Mode = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Mode)?.FirstOrDefault()?.Value;
            }
        }
    }
}
