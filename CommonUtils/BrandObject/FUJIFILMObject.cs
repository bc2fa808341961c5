/*
 * Reads a printer's model, serial, speed, colour type, counters, faults and toner levels through
 * configured OIDs via GetValueByOid, and reports them with UploadHttpData. GetMode runs first in
 * the machine-info paths: it takes the model from a brand string, or from a plain model OID when
 * that string is empty. GetColor sets ColourType, and GetCounter relies on it being set before it
 * is called, because it picks which counter OIDs to read from that field. UploadException keeps
 * the shared list ReadConfig.hasSendFaultCodes of faults already sent, per machine number, so that
 * only new faults are uploaded and cleared ones are forgotten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using Newtonsoft.Json;


namespace CommonUtils.BrandObject
{
    /// <summary>
    /// 富士(FUJIFILM)品牌
    /// </summary>
    public class FUJIFILMObject : BaseObject
    {
        /// <summary>
        /// 获取机器信息
        /// </summary>
        public override void GetMachineMsg(MachineConfig machineConfig)
        {
            // Mode is filled first, either from the brand string or from the fallback model OID.
            GetMode(machineConfig);

            // Only the first returned row is used, and the null-conditional chain leaves MachineSn
            // null when the query returns null or no rows.
            machineConfig.MachineSn = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineSn)?.FirstOrDefault()?.Value;
            machineConfig.Speed = DataFunction.ConvertToInt(GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Speed)?.FirstOrDefault()?.Value);

            machineConfig.DevOid = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.DevOid)?.FirstOrDefault()?.Value;
            // ColourType must be assigned before GetCounter is called on the line below.
            // GetCounter branches on it and returns an all-zero counter for any value other than
            // Color or WhiteAndBlack.
            machineConfig.ColourType = GetColor(machineConfig);
            // The display label follows ColourType: 彩机 for Color, 黑白机 for every other value.
            machineConfig.ColourTypeStr = machineConfig.ColourType == (int)MachineColourType.Color ? "彩机" : "黑白机";

            Counter counter = GetCounter(machineConfig);
            machineConfig.black_white_counter = counter.black_white_counter;
            machineConfig.colour_counter = counter.colour_counter;
        }

        /// <summary>
        /// 设备类别
        /// </summary>
        private static int GetColor(MachineConfig machineConfig)
        {
            // The toner bottle rows also serve to detect colour. The machine counts as colour as
            // soon as one bottle name matches any rule whose Item is 红色粉瓶.
            List<TableData> powder_tableData = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Powder_Bottle);
            List<string> values = powder_tableData.Select(c => c.Value).ToList();

            foreach (string value in values)
            {
                if (DataFunction.IsMateValue(value, MateValueConfigs.FindAll(c => c.Item == "红色粉瓶")))
                {
                    return (int)MachineColourType.Color;
                }
            }
            // Reached when no bottle matched, including when the bottle list is empty.
            return (int)MachineColourType.WhiteAndBlack;
        }

        /// <summary>
        /// 上传机器基础数据
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void UploadMachineMsg(MachineConfig machineConfig)
        {
            // Unlike GetMachineMsg, this path sets neither ColourType nor the counters. A missing
            // model is only logged, and the remaining reads still run.
            GetMode(machineConfig);
            if (machineConfig.Mode == "" || machineConfig.Mode == null)
            {
                LogHelper.WriteLog("查询不到型号：" + JsonConvert.SerializeObject(machineConfig));
            }

            machineConfig.MachineSn = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineSn)?.FirstOrDefault()?.Value;
            machineConfig.Speed = DataFunction.ConvertToInt(GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Speed)?.FirstOrDefault()?.Value);

            machineConfig.DevOid = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.DevOid)?.FirstOrDefault()?.Value;
        }

        /// <summary>
        /// 获取机器计数器值
        /// </summary>
        /// <param name="machineConfig"></param> 
        public override Counter GetCounter(MachineConfig machineConfig)
        {
            // Counter fields start at 0, and 0 is treated as "not found" by the fallback and
            // logging checks below.
            Counter counter = new Counter();
            if (machineConfig.ColourType == (int)MachineColourType.WhiteAndBlack)
            {
                // Counter_content rows are labels. Each label row's Oid is combined with
                // Counter_num through GetValueByTwoOid to read that row's value.
                List<TableData> counterContent = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_content);

                foreach (TableData item in counterContent)
                {
                    if (DataFunction.IsMateValue(item.Value, MateValueConfigs.FindAll(c => c.Item == "黑白机-计数器")))
                    {
                        Int64 num = DataFunction.ConvertToInt64(
                            GetValueByOid.GetValueByTwoOid(machineConfig, item.Oid, ReadConfig.printerOidConfigs.Counter_num).FirstOrDefault()?.Value);
                        // There is no break, so among several matching label rows the last one
                        // with a positive value wins. For example, values 100 then 250 give 250.
                        if (num > 0)
                        {
                            counter.black_white_counter = num;
                        }
                    }
                }

                // The single fixed black-machine counter OID is tried only when no labelled
                // counter gave a positive value.
                if (counter.black_white_counter == 0)
                {
                    Int64 num = DataFunction.ConvertToInt64(GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_blackMachine).FirstOrDefault()?.Value);
                    counter.black_white_counter = num;
                }

                if (counter.black_white_counter == 0)
                {
                    LogHelper.WriteLog("黑白机查询不到计数器：" + JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                }
            }
            else if (machineConfig.ColourType == (int)MachineColourType.Color)
            {
                // Fujifilm_counter_black is a list of candidate OIDs tried in order. Each is
                // wrapped in a one-element list so that GetValue queries it alone, and the first
                // positive value ends the search.
                foreach (OidConfig item in ReadConfig.printerOidConfigs.Fujifilm_counter_black)
                {
                    List<OidConfig> oids = new List<OidConfig> { new OidConfig { Brand = item.Brand, Oid = item.Oid, Mode = item.Mode } };
                    var value = GetValueByOid.GetValue(machineConfig, oids).FirstOrDefault()?.Value;
                    Int64 num = DataFunction.ConvertToInt64(value);

                    if (num > 0)
                    {
                        counter.black_white_counter = num;
                        break;
                    }
                }

                if (counter.black_white_counter == 0)
                {
                    LogHelper.WriteLog("彩机查询不到黑白计数器：" + JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                }

                // The colour counter uses the same first-positive-candidate search over
                // Fujifilm_counter_color.
                foreach (OidConfig item in ReadConfig.printerOidConfigs.Fujifilm_counter_color)
                {
                    List<OidConfig> oids = new List<OidConfig> { new OidConfig { Brand = item.Brand, Oid = item.Oid, Mode = item.Mode } };
                    var value = GetValueByOid.GetValue(machineConfig, oids).FirstOrDefault()?.Value;
                    Int64 num = DataFunction.ConvertToInt64(value);

                    if (num > 0)
                    {
                        counter.colour_counter = num;
                        break;
                    }
                }

                if (counter.colour_counter == 0)
                {
                    LogHelper.WriteLog("彩机查询不到彩色计数器：" + JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                }
            }

            return counter;
        }

        /// <summary>
        /// 上传计数器值
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void UploadCounter(MachineConfig machineConfig)
        {
            // reportTime is local time formatted as text.
            SendDateReportData sendDateReportData = new SendDateReportData
            {
                deviceGroupId = machineConfig.MachineNo,
                customerId = machineConfig.CustomerId,
                reportTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            };

            // The counter depends on ColourType already being set on machineConfig, for example by
            // GetMachineMsg.
            Counter counter = GetCounter(machineConfig);

            sendDateReportData.blackWhiteCounter = counter.black_white_counter;
            // Only one colour counter is read, so the same value is sent as the cyan, magenta and
            // yellow counters.
            sendDateReportData.cyanCounter = counter.colour_counter;
            sendDateReportData.magentaCounter = counter.colour_counter;
            sendDateReportData.yellowCounter = counter.colour_counter;
            // GetCounter here never assigns fifth_counter, so whatever a new Counter holds is
            // sent.
            sendDateReportData.fifthCounter = counter.fifth_counter;

            ExecuteResult result = UploadHttpData.SendDateReport(sendDateReportData);

            // A failed upload is only logged; nothing is retried within this call.
            if (!result.IsOk)
            {
                LogHelper.WriteLog("上报机器计数器数据失败：" + result.Message + " 机器数据：" + JsonConvert.SerializeObject(machineConfig));
            }
        }

        /// <summary>
        /// 上传异常信息
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void UploadException(MachineConfig machineConfig)
        {
            // A null or empty result means the machine reports no faults, which leads to the else
            // branch that clears this machine's remembered faults.
            List<TableData> exceptionDatas = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Exception);

            if (exceptionDatas != null && exceptionDatas.Count > 0)
            {
                int? machineState = null;
                List<TableData> tableDataList = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineState);
                // When several state rows exist, the highest numeric value is reported as
                // machineStateCode for every fault.
                if (tableDataList.Count > 0)
                {
                    machineState = tableDataList.Max(c => Convert.ToInt32(c.Value));
                }

                List<SendFaultCode> currentFaultCodes = new List<SendFaultCode>();
                foreach (TableData exceptionData in exceptionDatas)
                {
                    // Text fields start as empty strings so that the IsNullOrEmpty filters and key
                    // concatenations below see consistent values.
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

                    // GetNumCode splits the raw fault text into numCode, scCode and stateDescribe.
                    GetNumCode(sendFaultCode, exceptionData); //SC670    First I/O time error(event number=B0001)

                    // Faults whose code is configured as suppressed for this model are dropped
                    // here and never reach the sent-list logic.
                    if (CheckNumData(sendFaultCode))
                        currentFaultCodes.Add(sendFaultCode);
                }

                // The sent list is shared across machines and created lazily. Its entries are told
                // apart by deviceGroupId.
                if (ReadConfig.hasSendFaultCodes == null)
                {
                    ReadConfig.hasSendFaultCodes = new List<SendFaultCode>();
                }
                //已保存但当前已不存在的异常 移除
                ReadConfig.hasSendFaultCodes
                    .RemoveAll(c =>
                        !string.IsNullOrEmpty(c.jamDescribe)
                        && c.deviceGroupId == machineConfig.MachineNo
                        && !currentFaultCodes
                        .Where(x => !string.IsNullOrEmpty(x.jamDescribe) && x.deviceGroupId == machineConfig.MachineNo)
                        .Select(x => x.jamDescribe + x.numCode)
                        .Contains(c.jamDescribe + c.numCode)
                    );

                // The scCode+numCode pass works like the jam pass above. A remembered entry for
                // this machine whose key is no longer among the current faults is removed, so the
                // fault is uploaded again if it reappears.
                ReadConfig.hasSendFaultCodes
                   .RemoveAll(c =>
                       !string.IsNullOrEmpty(c.scCode)
                       && c.deviceGroupId == machineConfig.MachineNo
                       && !currentFaultCodes
                       .Where(x => !string.IsNullOrEmpty(x.scCode) && x.deviceGroupId == machineConfig.MachineNo)
                       .Select(x => x.scCode + x.numCode)
                       .Contains(c.scCode + c.numCode)
                   );

                // The third pass keys on stateDescribe+numCode. GetNumCode sets scCode on every
                // fault and leaves jamDescribe empty, so for faults produced here the scCode and
                // stateDescribe passes are the ones that match.
                ReadConfig.hasSendFaultCodes
                   .RemoveAll(c =>
                       !string.IsNullOrEmpty(c.stateDescribe)
                       && c.deviceGroupId == machineConfig.MachineNo
                       && !currentFaultCodes
                       .Where(x => !string.IsNullOrEmpty(x.stateDescribe) && x.deviceGroupId == machineConfig.MachineNo)
                       .Select(x => x.stateDescribe + x.numCode)
                       .Contains(c.stateDescribe + c.numCode)
                   );

                //现有的移除已经保存过的，剩余的为需要新上传的
                List<SendFaultCode> sendFaultCodes = new List<SendFaultCode>();
                // Each AddRange keeps the current faults whose key of that kind is not yet in the
                // sent list. A fault whose scCode was sent before but whose stateDescribe is new
                // is therefore still selected.
                sendFaultCodes.AddRange(
                    currentFaultCodes
                    .Where(c => !string.IsNullOrEmpty(c.jamDescribe) && c.deviceGroupId == machineConfig.MachineNo
                    && !ReadConfig.hasSendFaultCodes
                    .Where(x => !string.IsNullOrEmpty(x.jamDescribe) && x.deviceGroupId == machineConfig.MachineNo)
                    .Select(x => x.jamDescribe + x.numCode)
                    .Contains(c.jamDescribe + c.numCode)).ToList()
                     );

                // A fault with both scCode and stateDescribe set can be selected by both passes,
                // so the same object may be added twice.
                sendFaultCodes.AddRange(
                    currentFaultCodes
                    .Where(c => !string.IsNullOrEmpty(c.scCode) && c.deviceGroupId == machineConfig.MachineNo
                    && !ReadConfig.hasSendFaultCodes
                    .Where(x => !string.IsNullOrEmpty(x.scCode) && x.deviceGroupId == machineConfig.MachineNo)
                    .Select(x => x.scCode + x.numCode)
                    .Contains(c.scCode + c.numCode)).ToList()
                   );

                sendFaultCodes.AddRange(
                    currentFaultCodes
                    .Where(c => !string.IsNullOrEmpty(c.stateDescribe) && c.deviceGroupId == machineConfig.MachineNo
                    && !ReadConfig.hasSendFaultCodes
                    .Where(x => !string.IsNullOrEmpty(x.stateDescribe) && x.deviceGroupId == machineConfig.MachineNo)
                    .Select(x => x.stateDescribe + x.numCode)
                    .Contains(c.stateDescribe + c.numCode)).ToList()
                     );

                // Counters are read only when there is something to send, and once for all faults.
                if (sendFaultCodes.Count > 0)
                {
                    Counter counter = GetCounter(machineConfig);

                    // Distinct removes a fault object that was added by more than one pass, so it
                    // is uploaded once.
                    foreach (SendFaultCode sendFaultCode in sendFaultCodes.Distinct())
                    {
                        sendFaultCode.blackWhiteCounter = counter.black_white_counter;
                        sendFaultCode.cyanCounter = counter.colour_counter;
                        sendFaultCode.magentaCounter = counter.colour_counter;
                        sendFaultCode.yellowCounter = counter.colour_counter;
                        sendFaultCode.fifthCounter = counter.fifth_counter;
                        ExecuteResult result = UploadHttpData.SendFaultCode(sendFaultCode);

                        // Only successful uploads are remembered. A failed fault stays unknown to
                        // the sent list and is tried again on the next call.
                        if (result.IsOk)
                        {
                            ReadConfig.hasSendFaultCodes.Add(sendFaultCode);
                        }
                        else
                        {
                            LogHelper.WriteLog("上报机器异常数据失败：" + result.Message + " 机器数据：" + JsonConvert.SerializeObject(machineConfig));
                        }
                    }
                }
            }
            else
            {
                //机器没异常
                ReadConfig.hasSendFaultCodes?.RemoveAll(c => c.deviceGroupId.Equals(machineConfig.MachineNo));
            }
        }

        /// <summary>
        /// 上传粉量信息
        /// </summary>
        /// <param name="machineConfig"></param>
        public override void UploadPowder(MachineConfig machineConfig)
        {
            // Counters are read once and reused for every bottle.
            Counter counter = GetCounter(machineConfig);
            List<TableData> powderBottles = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Powder_Bottle);

            // Without bottle rows there is nothing to report, so the gap is logged and the method
            // stops.
            if (powderBottles == null || powderBottles.Count == 0)
            {
                LogHelper.WriteLog("机器查询不到粉瓶配置：" + JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                return;
            }

            // The bottle OID is queried again for this loop rather than reusing powderBottles.
            foreach (TableData powderBottle in GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Powder_Bottle))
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

                sendPowderData.toneybottleName = powderBottle.Value;
                // Each bottle row's Oid is combined with Powder_Num and Powder_Total to read that
                // bottle's remaining amount and capacity.
                Int64 num = DataFunction.ConvertToInt64(GetValueByOid.GetValueByTwoOid(machineConfig, powderBottle.Oid, ReadConfig.printerOidConfigs.Powder_Num)?.FirstOrDefault()?.Value);
                Int64 total = DataFunction.ConvertToInt64(GetValueByOid.GetValueByTwoOid(machineConfig, powderBottle.Oid, ReadConfig.printerOidConfigs.Powder_Total)?.FirstOrDefault()?.Value);

                if (total > 0 && num > 0)
                {
                    // With both values positive, a percentage is sent. For example, num 30 and
                    // total 120 give 0.25, which the "0%" format renders as "25%"; stripping %
                    // leaves 25.
                    double ratio = (double)num / total;
                    sendPowderData.toneyNum = DataFunction.ConvertToInt64(ratio.ToString("0%").Replace("%", ""));
                }
                else
                {
                    // When either value is 0 or negative, the raw num is sent unchanged.
                    sendPowderData.toneyNum = num;
                }

                // A black-and-white machine attributes every bottle to the black-and-white
                // counter.
                if (machineConfig.ColourType == (int)MachineColourType.WhiteAndBlack)
                {
                    sendPowderData.counter = counter.black_white_counter;
                }
                else
                {
                    // On colour machines the bottle name picks the counter: the black rule gives
                    // the black-and-white counter, the fifth-colour rule gives the fifth counter,
                    // and any other bottle gives the colour counter.
                    if (DataFunction.IsMateValue(powderBottle.Value, MateValueConfigs.FindAll(c => c.Item == "黑色粉瓶")))
                    {
                        sendPowderData.counter = counter.black_white_counter;
                    }
                    else if (DataFunction.IsMateValue(powderBottle.Value, MateValueConfigs.FindAll(c => c.Item == "第五色粉瓶")))
                    {
                        sendPowderData.counter = counter.fifth_counter;
                    }
                    else
                    {
                        sendPowderData.counter = counter.colour_counter;
                    }
                }

                ExecuteResult result = UploadHttpData.SendPowerData(sendPowderData);

                if (!result.IsOk)
                {
                    LogHelper.WriteLog("上报机器粉量数据失败：" + result.Message + " 机器数据：" + JsonConvert.SerializeObject(machineConfig));
                }
            }
        }


        /// <summary>
        /// 获取错误代码
        /// </summary>
        public void GetNumCode(SendFaultCode sendFaultCode, TableData exceptionData)
        {
            // The first space-separated token becomes both numCode and scCode, and the rest
            // becomes stateDescribe. For example, "SC670    First I/O time error(event
            // number=B0001)" gives "SC670". Removing "SC670 " leaves the description with three
            // leading spaces. Text without a space keeps the whole value as both code and
            // description.
            string[] strings = exceptionData.Value.Split(' ');
            sendFaultCode.numCode = strings[0];
            sendFaultCode.scCode = strings[0];
            sendFaultCode.stateDescribe = exceptionData.Value.Replace(sendFaultCode.numCode + " ", "");
        }

        /// <summary>
        /// 校验故障代码是否需要上报
        /// </summary>
        /// <param name="sendFaultCode"></param>
        /// <returns></returns>
        private bool CheckNumData(SendFaultCode sendFaultCode)
        {
            //list 通用的发送  没通用的
            List<FindNumData> findNumDatas = BaseObject.FindNumDatas.Where(c => c.series.Split('/').Where(x => !string.IsNullOrEmpty(x)).Contains(sendFaultCode.kernelType)).ToList();

            // findNumDatas holds entries whose '/'-separated series list contains this fault's
            // model; for example, series "A/B" matches model "B". When any such entries exist,
            // only they are consulted. Otherwise every entry is checked regardless of series.
            if (findNumDatas.Count > 0)
            {
                // A matching numCode whose state is 是 marks the code as suppressed, so false is
                // returned and the fault is not reported.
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
                if (BaseObject.FindNumDatas.Any(c => c.numCode == sendFaultCode.numCode && c.state == "是"))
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
        /// 获取设备型号
        /// </summary>
        /// <param name="machineConfig"></param>
        private static void GetMode(MachineConfig machineConfig)
        {
            // The brand string is read through its own query method. When it is empty, Mode comes
            // from the plain model OID instead.
            var returnStr = GetValueByOid.GetValue_XeBrandAndMode(machineConfig, ReadConfig.printerOidConfigs.BrandAndMode)?.FirstOrDefault()?.Value;
            if (!string.IsNullOrEmpty(returnStr))
            {
                // The lazy group captures the text between the literal word and the first
                // following " with". The match is case-sensitive.
                string pattern = @"Xerox\s(.*?)\swith";
                Regex regex = new Regex(pattern);
                Match match = regex.Match(returnStr);

                if (match.Success)
                {
                    string value = match.Groups[1].Value;
                    machineConfig.Mode = value;
                    Console.WriteLine(value);
                }
                else
                {
                    // When the pattern fails, Mode is left as it was, not cleared, and only a
                    // console message is written.
                    Console.WriteLine("未找到匹配项");
                }
            }
            else
            {
                machineConfig.Mode = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Mode)?.FirstOrDefault()?.Value;
            }
        }
    }
}
