/*
 * Reads a printer's model, serial number, speed, device identifier and page counters through OID
 * lookups configured in ReadConfig.printerOidConfigs, and reports counters, faults and toner
 * levels through UploadHttpData. The colour type comes from whether any counter-content entry
 * matches the "彩色计数器" patterns in MateValueConfigs. GetCounter branches on the stored ColourType,
 * so GetMachineMsg sets that field before it reads counters, and the upload methods use whatever
 * ColourType the config already holds. UploadException parses each fault string and filters it
 * through FindNumDatas. It uses the shared list ReadConfig.hasSendFaultCodes so that each fault is
 * sent once per machine until it clears. Failed uploads are logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonUtils.BrandObject
{
    public class RICOHObject : BaseObject
    {
        /// <summary>
        /// Fills the identity fields first, then ColourType, then the counters. This order matters
        /// because GetCounter reads ColourType; if GetCounter ran before GetColor, it would branch
        /// on a stale or unset value.
        /// </summary>
        public override void GetMachineMsg(MachineConfig machineConfig)
        {
            // When the lookup returns no rows, FirstOrDefault yields null and the ?. operator
            // stores null instead of throwing.
            machineConfig.Mode = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Mode).FirstOrDefault()?.Value;
            machineConfig.MachineSn = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineSn).FirstOrDefault()?.Value;
            machineConfig.Speed = (GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Speed).FirstOrDefault()?.Value).ConvertToInt();
            machineConfig.DevOid = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.DevOid).FirstOrDefault()?.Value;
            machineConfig.ColourType = GetColor(machineConfig);
            // GetColor only returns Color or WhiteAndBlack, so every other value gets the "黑白机"
            // label.
            machineConfig.ColourTypeStr = machineConfig.ColourType == (int)MachineColourType.Color ? "彩机" : "黑白机";

            Counter counter = GetCounter(machineConfig);
            machineConfig.black_white_counter = counter.black_white_counter;
            machineConfig.colour_counter = counter.colour_counter;
        }

        /// <summary>
        /// Scans the counter-content table and returns Color at the first row that matches the
        /// "彩色计数器" patterns. An empty table, or one with no match, gives WhiteAndBlack.
        /// </summary>
        private static int GetColor(MachineConfig machineConfig)
        {
            List<TableData> counterInfo = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_content);
            List<string> counterData = counterInfo.Select(c => c.Value).ToList();
            foreach (string s in counterData)
            {
                if (s.IsMateValue(MateValueConfigs.FindAll(c => c.Item == "彩色计数器")))
                    return (int)MachineColourType.Color;
            }
            return (int)MachineColourType.WhiteAndBlack;
        }

        /// <summary>
        /// Refreshes the same four identity fields as GetMachineMsg. ColourType, ColourTypeStr and
        /// the counters are left as they were.
        /// </summary>
        public override void UploadMachineMsg(MachineConfig machineConfig)
        {
            machineConfig.Mode = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Mode).FirstOrDefault()?.Value;
            machineConfig.MachineSn = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineSn).FirstOrDefault()?.Value;
            machineConfig.Speed = (GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Speed).FirstOrDefault()?.Value).ConvertToInt();
            machineConfig.DevOid = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.DevOid).FirstOrDefault()?.Value;
        }

        /// <summary>
        /// Builds a Counter for the machine's stored ColourType. If ColourType is neither
        /// WhiteAndBlack nor Color, the freshly constructed Counter is returned without any
        /// lookups.
        /// </summary>
        public override Counter GetCounter(MachineConfig machineConfig)
        {
            Counter counter = new Counter();
            if (machineConfig.ColourType == (int)MachineColourType.WhiteAndBlack) //黑白机
            {
                List<TableData> counterInfo = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_content);
                foreach (TableData tableData in counterInfo)
                {
                    // For each counter-content row whose text matches "黑白机-计数器", the count is read
                    // from the OID formed from that row's Oid and Counter_num. Only positive
                    // values are stored, and a later matching row overwrites an earlier one. For
                    // example, rows reading 1200 then 0 keep 1200, while rows reading 1200 then
                    // 1500 end with 1500.
                    if (tableData.Value.IsMateValue(MateValueConfigs.FindAll(c => c.Item == "黑白机-计数器")))
                    {
                        long oidValue = (GetValueByOid.GetValueByTwoOid(machineConfig, tableData.Oid, ReadConfig.printerOidConfigs.Counter_num).FirstOrDefault()?.Value).ConvertToInt64();
                        if (oidValue > 0)
                        {
                            counter.black_white_counter = oidValue;
                        }
                    }
                }

                // Falls back to the single Counter_blackMachine OID only when no table row gave a
                // positive count. This value is stored as read, even if it is zero.
                if (counter.black_white_counter == 0)
                {
                    long oidValue = (GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_blackMachine).FirstOrDefault()?.Value).ConvertToInt64();
                    counter.black_white_counter = oidValue;
                }

                // Logs with the flag true and the machine config when neither source produced a
                // count.
                if (counter.black_white_counter == 0)
                {
                    LogHelper.WriteLog($"黑白机查询不到计数器：{Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig)}", true, machineConfig);
                }
            }
            else if (machineConfig.ColourType == (int)MachineColourType.Color)
            {
                List<TableData> counterInfo = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_content);
                foreach (TableData tableData in counterInfo)
                {
                    // Each row is tested against the black-and-white, colour and fifth-colour
                    // patterns in that order. Because these are else-if branches, a row matching
                    // "黑白计数器" is never counted as colour or fifth. As in the black-and-white
                    // branch, only positive readings are kept and the last match wins.
                    if (tableData.Value.IsMateValue(MateValueConfigs.FindAll(c => c.Item == "黑白计数器")))
                    {
                        long oidValue = (GetValueByOid.GetValueByTwoOid(machineConfig, tableData.Oid,
                                ReadConfig.printerOidConfigs.Counter_num).FirstOrDefault()?.Value)
                            .ConvertToInt64();
                        if (oidValue > 0)
                        {
                            counter.black_white_counter = oidValue;
                        }
                    }
                    else if (tableData.Value.IsMateValue(MateValueConfigs.FindAll(c => c.Item == "彩色计数器")))
                    {
                        long oidValue = (GetValueByOid.GetValueByTwoOid(machineConfig, tableData.Oid,
                                ReadConfig.printerOidConfigs.Counter_num).FirstOrDefault()?.Value)
                            .ConvertToInt64();
                        if (oidValue > 0)
                        {
                            counter.colour_counter = oidValue;
                        }
                    }
                    else if (tableData.Value.IsMateValue(MateValueConfigs.FindAll(c => c.Item == "第五色计数器")))
                    {
                        long oidValue = (GetValueByOid.GetValueByTwoOid(machineConfig, tableData.Oid,
                                ReadConfig.printerOidConfigs.Counter_num).FirstOrDefault()?.Value)
                            .ConvertToInt64();
                        if (oidValue > 0)
                        {
                            counter.fifth_counter = oidValue;
                        }
                    }
                }

                // Only the black-and-white and colour counters are logged when missing; a zero
                // fifth counter is not logged.
                if (counter.black_white_counter == 0)
                {
                    LogHelper.WriteLog($"彩机查询不到黑白计数器：{Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig)}"
                        , true, machineConfig);
                }

                if (counter.colour_counter == 0)
                {
                    LogHelper.WriteLog($"彩机查询不到彩色计数器：{Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig)}"
                        , true, machineConfig);
                }
            }

            return counter;
        }

        /// <summary>
        /// Sends one counter report stamped with the local time as "yyyy-MM-dd HH:mm:ss". The
        /// single colour counter is copied into the cyan, magenta and yellow fields.
        /// </summary>
        public override void UploadCounter(MachineConfig machineConfig)
        {
            SendDateReportData sendDateReportData = new SendDateReportData
            {
                deviceGroupId = machineConfig.MachineNo,
                customerId = machineConfig.CustomerId,
                reportTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            // GetCounter uses the ColourType already on the config, so GetMachineMsg has to have
            // set it beforehand for the right branch to run.
            Counter counter = GetCounter(machineConfig);
            sendDateReportData.blackWhiteCounter = counter.black_white_counter;
            sendDateReportData.cyanCounter = counter.colour_counter;
            sendDateReportData.magentaCounter = counter.colour_counter;
            sendDateReportData.yellowCounter = counter.colour_counter;
            sendDateReportData.fifthCounter = counter.fifth_counter;

            ExecuteResult result = UploadHttpData.SendDateReport(sendDateReportData);
            if (!result.IsOk)
            {
                LogHelper.WriteLog($"上报机器计数器数据失败：{result.Message} " +
                                   $"机器数据：{Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig)}", false, null);
            }
        }

        /// <summary>
        /// Sends only faults that are new for this machine. Faults that have disappeared since the
        /// last poll are dropped from the shared hasSendFaultCodes list, so if they return later
        /// they are reported again.
        /// </summary>
        public override void UploadException(MachineConfig machineConfig)
        {
            List<TableData> exceptionDatas = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Exception);
            // An empty or null exception table takes the else branch, which forgets every
            // remembered fault for this machine.
            if (exceptionDatas != null && exceptionDatas.Count > 0)
            {
                int? machineState = null;
                List<TableData> machineStateData =
                    GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineState);
                if (machineStateData.Count > 0)
                {
                    // Each state value goes through Convert.ToInt32, and the largest one is
                    // attached to every fault. For example, states "3" and "10" give 10.
                    machineState = machineStateData.Max(c => Convert.ToInt32(c.Value)); //取最大的机器请求状态
                }

                List<SendFaultCode> currentFaultCodes = new List<SendFaultCode>();
                foreach (TableData exceptionData in exceptionDatas)
                {
                    // The description and code fields start as empty strings. GetNumCode then
                    // fills in exactly one of jamDescribe, scCode or stateDescribe, plus numCode,
                    // and the IsNullOrEmpty filters below use these to sort faults into
                    // categories.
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
                        numCode = ""
                    };
                    GetNumCode(sendFaultCode, exceptionData);
                    // Faults that CheckNumData rejects never reach the dedup lists, so they are
                    // neither sent nor remembered.
                    if (CheckNumData(sendFaultCode))
                        currentFaultCodes.Add(sendFaultCode);
                }

                // The shared list is created lazily on first use and is kept across calls and
                // across machines. Entries are told apart by deviceGroupId.
                if (ReadConfig.hasSendFaultCodes == null)
                {
                    ReadConfig.hasSendFaultCodes = new List<SendFaultCode>();
                }

                // Removes this machine's remembered jams whose jamDescribe+numCode key is missing
                // from the current poll. For example, a remembered "jam"+"J12" that is no longer
                // reported is dropped, so it will be sent again if it recurs.
                ReadConfig.hasSendFaultCodes.RemoveAll(c =>
                    !string.IsNullOrEmpty(c.jamDescribe) && c.deviceGroupId == machineConfig.MachineNo &&
                    !currentFaultCodes.Where(x =>
                        !string.IsNullOrEmpty(x.jamDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x =>
                        x.jamDescribe + x.numCode).Contains(c.jamDescribe + c.numCode));
                // Does the same pruning for SC faults, keyed by scCode+numCode.
                ReadConfig.hasSendFaultCodes.RemoveAll(c =>
                    !string.IsNullOrEmpty(c.scCode) && c.deviceGroupId == machineConfig.MachineNo &&
                    !currentFaultCodes.Where(x =>
                        !string.IsNullOrEmpty(x.scCode) && x.deviceGroupId == machineConfig.MachineNo).Select(x =>
                        x.scCode + x.numCode).Contains(c.scCode + c.numCode));
                // Does the same pruning for other states, keyed by stateDescribe+numCode.
                ReadConfig.hasSendFaultCodes.RemoveAll(c =>
                    !string.IsNullOrEmpty(c.stateDescribe) && c.deviceGroupId == machineConfig.MachineNo &&
                    !currentFaultCodes.Where(x =>
                        !string.IsNullOrEmpty(x.stateDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x =>
                        x.stateDescribe + x.numCode).Contains(c.stateDescribe + c.numCode));
                //获得需要上传的异常信息
                List<SendFaultCode> sendFaultCodes = new List<SendFaultCode>();
                // Keeps current jams whose key is not already remembered. The remembered list is
                // only added to after sending, so two identical faults in one poll are both sent.
                sendFaultCodes.AddRange(currentFaultCodes.Where(c =>
                    !string.IsNullOrEmpty(c.jamDescribe) && c.deviceGroupId == machineConfig.MachineNo &&
                    !ReadConfig.hasSendFaultCodes.Where(x =>
                        !string.IsNullOrEmpty(x.jamDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x =>
                        x.jamDescribe + x.numCode).Contains(c.jamDescribe + c.numCode)).ToList());
                // Selects new SC faults in the same way. A fault whose category field is still
                // empty lands in none of the three selections.
                sendFaultCodes.AddRange(currentFaultCodes.Where(c =>
                    !string.IsNullOrEmpty(c.scCode) && c.deviceGroupId == machineConfig.MachineNo &&
                    !ReadConfig.hasSendFaultCodes.Where(x =>
                        !string.IsNullOrEmpty(x.scCode) && x.deviceGroupId == machineConfig.MachineNo).Select(x =>
                        x.scCode + x.numCode).Contains(c.scCode + c.numCode)).ToList());
                // Selects new state faults using the same key rule.
                sendFaultCodes.AddRange(currentFaultCodes.Where(c =>
                    !string.IsNullOrEmpty(c.stateDescribe) && c.deviceGroupId == machineConfig.MachineNo &&
                    !ReadConfig.hasSendFaultCodes.Where(x =>
                        !string.IsNullOrEmpty(x.stateDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x =>
                        x.stateDescribe + x.numCode).Contains(c.stateDescribe + c.numCode)).ToList());
                // Counters are only read when there is at least one fault to send.
                if (sendFaultCodes.Count > 0)
                {
                    Counter counter = GetCounter(machineConfig);
                    foreach (SendFaultCode sendFaultCode in sendFaultCodes)
                    {
                        sendFaultCode.blackWhiteCounter = counter.black_white_counter;
                        sendFaultCode.cyanCounter = counter.colour_counter;
                        sendFaultCode.magentaCounter = counter.colour_counter;
                        sendFaultCode.yellowCounter = counter.colour_counter;
                        sendFaultCode.fifthCounter = counter.fifth_counter;
                        ExecuteResult result = UploadHttpData.SendFaultCode(sendFaultCode);
                        // Only successfully sent faults are remembered. A failed one stays out of
                        // the list and is picked up again as new on the next call.
                        if (result.IsOk)
                        {
                            ReadConfig.hasSendFaultCodes.Add(sendFaultCode);
                        }
                        else
                        {
                            LogHelper.WriteLog($"上报机器异常数据失败：{result.Message} " +
                                               $"机器数据：{Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig)}", false, null);
                        }
                    }
                }
            }
            else
            {
                ReadConfig.hasSendFaultCodes?.RemoveAll(c => c.deviceGroupId.Equals(machineConfig.MachineNo));
            }
        }

        /// <summary>
        /// Reads the counters once, then sends one report for each toner bottle row. The bottle
        /// name is the row's text, and its level is read under that row's Oid.
        /// </summary>
        public override void UploadPowder(MachineConfig machineConfig)
        {
            Counter counter = GetCounter(machineConfig);
            List<TableData> toneys = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Powder_Bottle);
            if (toneys == null || toneys.Count == 0)
            {
                LogHelper.WriteLog($"机器查询不到粉瓶配置：{Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig)}", true, machineConfig);
            }
            else
            {
                foreach (TableData toney in toneys)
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
                    sendPowderData.toneybottleName = toney.Value;
                    // A level that reads as zero is logged, but the report is still sent with
                    // toneyNum 0.
                    sendPowderData.toneyNum = (GetValueByOid.GetValueByTwoOid(machineConfig, toney.Oid, ReadConfig.printerOidConfigs.Powder_Num).FirstOrDefault()?.Value).ConvertToInt64();
                    if (sendPowderData.toneyNum == 0)
                    {
                        LogHelper.WriteLog($"根据粉瓶找粉量失败，粉瓶描述：{toney.Value}：{Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig)}", false, null);
                    }

                    // On a black-and-white machine, every bottle reports the black-and-white
                    // counter. Any other ColourType goes to the else branch, which picks a counter
                    // by matching the bottle's name.
                    if (machineConfig.ColourType == (int)MachineColourType.WhiteAndBlack)
                    {
                        sendPowderData.counter = counter.black_white_counter;
                    }
                    else
                    {
                        // "黑色粉瓶" bottles use the black-and-white counter and "第五色粉瓶" bottles use
                        // the fifth counter. Every other bottle uses the shared colour counter.
                        if (toney.Value.IsMateValue(MateValueConfigs.FindAll(c => c.Item == "黑色粉瓶")))
                        {
                            sendPowderData.counter = counter.black_white_counter;
                        }
                        else if (toney.Value.IsMateValue(MateValueConfigs.FindAll(c => c.Item == "第五色粉瓶")))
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
                        LogHelper.WriteLog($"上报机器粉量数据失败：{result.Message} 机器数据：{Newtonsoft.Json.JsonConvert.SerializeObject(machineConfig)}", false, null);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts one fault string into the jam, SC or state category and pulls out the code in
        /// braces. For example, "Paper jam{J12}" split on '{' and '}' gives ["Paper jam","J12",""],
        /// so numCode is "J12" and jamDescribe is "Paper jam".
        /// </summary>
        public void GetNumCode(SendFaultCode sendFaultCode, TableData exceptionData)
        {
            if (exceptionData.Value.IsMateValue(MateValueConfigs.FindAll(c => c.Item == "异常-卡纸")))
            {
                string[] codeItems = exceptionData.Value.Split(new char[] { '{', '}' });
                if (codeItems.Length > 1)
                {
                    sendFaultCode.numCode = codeItems[1];
                }

                // If there are no braces, numCode stays "" and the Replace only strips a literal
                // "{}", so the description is the whole text.
                sendFaultCode.jamDescribe = exceptionData.Value.Replace("{" + sendFaultCode.numCode + "}", "");
            }
            else if (exceptionData.Value.IsMateValue(MateValueConfigs.FindAll(c => c.Item == "异常-sc")))
            {
                // The SC code is the segment after the first ':' or '{'. For example, "SC:542{S5}"
                // gives ["SC","542","S5}"], so scCode is "542", and the brace split below gives
                // numCode "S5". jamDescribe and stateDescribe stay empty.
                string[] scItems = exceptionData.Value.Split(new char[] { ':', '{' });
                if (scItems.Length > 1)
                {
                    sendFaultCode.scCode = scItems[1];
                }

                string[] codeItems = exceptionData.Value.Split(new char[] { '{', '}' });
                if (codeItems.Length > 1)
                {
                    sendFaultCode.numCode = codeItems[1];
                }
            }
            else
            {
                // Any string that matches neither pattern becomes a state fault, parsed in the
                // same way as a jam.
                string[] codeItems = exceptionData.Value.Split(new char[] { '{', '}' });
                if (codeItems.Length > 1)
                {
                    sendFaultCode.numCode = codeItems[1];
                }

                sendFaultCode.stateDescribe = exceptionData.Value.Replace("{" + sendFaultCode.numCode + "}", "");
            }
        }

        /// <summary>
        /// 检查是否需要上传异常码
        /// </summary>
        private bool CheckNumData(SendFaultCode sendFaultCode)
        {
            // Picks the FindNumDatas rows whose '/'-separated series list contains the fault's
            // model, with empty segments ignored. For example, "/A/B/" yields A and B. A null
            // kernelType matches no series.
            List<FindNumData> findNumDatas = BaseObject.FindNumDatas
                .Where(c => c.series.Split('/').Where(x => !string.IsNullOrEmpty(x)).Contains(sendFaultCode.kernelType)).ToList();
            if (findNumDatas.Count > 0)
            {
                // When rows for this model exist, only those rows decide. A row with the same
                // numCode and state "是" suppresses the fault.
                if (findNumDatas.Any(c => c.numCode == sendFaultCode.numCode && c.state == "是"))
                {
                    return false;
                }

                return true;
            }
            else
            {
                // When no row mentions the model, the whole table is checked with the same numCode
                // and "是" rule.
                if (BaseObject.FindNumDatas.Any(c => c.numCode == sendFaultCode.numCode && c.state == "是"))
                {
                    return false;
                }

                return true;
            }
        }
    }
}
