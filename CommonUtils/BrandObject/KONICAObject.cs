/*
 * Reads a printer's model, serial number, speed, device OID, colour capability, meter counters,
 * fault states and toner bottles over OID lookups, and uploads them to a reporting service.
 * GetMachineMsg sets ColourType first, and GetCounter branches on that field, so counters read
 * before it is set come back zero. Counter values can come from config entries holding
 * semicolon-separated OID lists that are summed, with the first entry whose sum is positive
 * winning. UploadException keeps already-sent fault codes in the shared
 * ReadConfig.hasSendFaultCodes list, so a fault is uploaded once while it persists and again only
 * after it has cleared.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonUtils.BrandObject
{
    public class KONICAObject : BaseObject
    {
        /// <summary>
        /// Fills machineConfig in place; GetColor must run before GetCounter because GetCounter
        /// picks the black-and-white or colour branch from ColourType.
        /// </summary>
        public override void GetMachineMsg(MachineConfig machineConfig)
        {
            GetMode(machineConfig);
            // Each lookup keeps only the first returned row; an empty result leaves the property
            // null, and for Speed passes null to ConvertToInt.
            machineConfig.MachineSn = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineSn).FirstOrDefault()?.Value;
            machineConfig.Speed = DataFunction.ConvertToInt(GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Speed).FirstOrDefault()?.Value);
            machineConfig.DevOid = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.DevOid).FirstOrDefault()?.Value;
            machineConfig.ColourType = GetColor(machineConfig);
            machineConfig.ColourTypeStr = machineConfig.ColourType == (int)MachineColourType.Color ? "彩机" : "黑白机";

            // The counter is read after ColourType is assigned above, so a colour machine gets
            // both its black and colour totals here.
            var counter = GetCounter(machineConfig);
            machineConfig.black_white_counter = counter.black_white_counter;
            machineConfig.colour_counter = counter.colour_counter;
        }

        private static void GetMode(MachineConfig machineConfig)
        {
            // The brand-and-model lookup is tried first, and the plain Mode OID is used only when
            // it returns nothing or an empty string.
            var modeStr = GetValueByOid.GetValue_KMBrandAndMode(machineConfig, ReadConfig.printerOidConfigs.BrandAndMode).FirstOrDefault()?.Value;
            if (!string.IsNullOrEmpty(modeStr))
            {
                // The longer two-word prefix is removed before the single brand word, so a value
                // like the two-word prefix plus "M100" becomes "M100"; only the single word
                // followed by " M100" would keep the leading space.
                machineConfig.Mode = modeStr.Replace("KONICA MINOLTA ", "").Replace("KONICA","");
            }
            else
            {
                machineConfig.Mode = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Mode).FirstOrDefault()?.Value;
            }
        }

        /// <summary>
        /// 获取彩色机器要获取的字段并判断是否彩机
        /// </summary>
        private static int GetColor(MachineConfig machineConfig)
        {
            // Each KM_counter_color entry is tried in order, and the machine counts as colour as
            // soon as one entry reads a positive total.
            foreach (var item in ReadConfig.printerOidConfigs.KM_counter_color)
            {
                long total = 0;
                // An entry's Oid may list several OIDs separated by semicolons; each is queried on
                // its own as a one-item list and the values are added, e.g. "a;b" reading 3 and 0
                // gives 3.
                foreach (var sItem in item.Oid.Split(';'))
                {
                    var itemOids = new List<OidConfig> { new OidConfig
                    {
                        Brand = item.Brand,
                        Oid = sItem,
                        Mode = item.Mode
                    }};
                    total += DataFunction.ConvertToInt64(GetValueByOid.GetValue(machineConfig, itemOids).FirstOrDefault()?.Value);
                }
                if (total > 0)
                {
                    return (int)MachineColourType.Color;
                }
            }
            // Reached when every entry sums to zero or less, including when KM_counter_color is
            // empty.
            return (int)MachineColourType.WhiteAndBlack;
        }

        /// <summary>
        /// Repeats the model lookup of GetMode and logs the whole config when no model is found,
        /// but sets neither ColourType nor the counters.
        /// </summary>
        public override void UploadMachineMsg(MachineConfig machineConfig)
        {
            var modeStr = GetValueByOid.GetValue_KMBrandAndMode(machineConfig, ReadConfig.printerOidConfigs.BrandAndMode).FirstOrDefault()?.Value;
            if (!string.IsNullOrEmpty(modeStr))
            {
                machineConfig.Mode = modeStr.Replace("KONICA MINOLTA ", "").Replace("KONICA", "");
            }
            else
            {
                machineConfig.Mode = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Mode).FirstOrDefault()?.Value;
            }
            if (string.IsNullOrEmpty(machineConfig.Mode))
            {
                LogHelper.WriteLog("查询不到型号：" + JsonConvert.SerializeObject(machineConfig));
            }
            machineConfig.MachineSn = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineSn).FirstOrDefault()?.Value;
            machineConfig.Speed = DataFunction.ConvertToInt(GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Speed).FirstOrDefault()?.Value);
            machineConfig.DevOid = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.DevOid).FirstOrDefault()?.Value;
        }

        /// <summary>
        /// Returns a new Counter without writing to machineConfig; fifth_counter is never assigned
        /// here, so callers read its default.
        /// </summary>
        public override Counter GetCounter(MachineConfig machineConfig)
        {
            Counter counter = new Counter();
            // A ColourType matching neither enum value skips both branches and yields all-zero
            // counts.
            if (machineConfig.ColourType == (int)MachineColourType.WhiteAndBlack)
            {
                var blackValue = DataFunction.ConvertToInt64(GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Counter_blackMachine).FirstOrDefault()?.Value);
                counter.black_white_counter = blackValue;
                if (counter.black_white_counter == 0)
                {
                    LogHelper.WriteLog("黑白机查询不到计数器：" + JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                }
            }
            else if (machineConfig.ColourType == (int)MachineColourType.Color)
            {
                // Same first-positive-sum search as GetColor, run over KM_counter_black for the
                // colour machine's black total.
                foreach (var item in ReadConfig.printerOidConfigs.KM_counter_black)
                {
                    long total = 0;
                    foreach (var sItem in item.Oid.Split(';'))
                    {
                        var itemOids = new List<OidConfig> { new OidConfig
                        {
                            Brand = item.Brand,
                            Oid = sItem,
                            Mode = item.Mode
                        } };
                        total += DataFunction.ConvertToInt64(GetValueByOid.GetValue(machineConfig, itemOids).FirstOrDefault()?.Value);
                    }
                    // Only a positive sum is kept and stops the search; zero or negative totals
                    // move on to the next entry.
                    if (total > 0)
                    {
                        counter.black_white_counter = total;
                        break;
                    }
                }
                // Zero after the loop means no entry gave a positive sum, and the failure is
                // logged with the machine data.
                if (counter.black_white_counter == 0)
                {
                    LogHelper.WriteLog("彩机查询不到黑白计数器：" + JsonConvert.SerializeObject(machineConfig), true, machineConfig);
                }

                // The colour total is searched independently of the black one, so one can be found
                // while the other is logged as missing.
                foreach (var item in ReadConfig.printerOidConfigs.KM_counter_color)
                {
                    long total = 0;
                    foreach (var sItem in item.Oid.Split(';'))
                    {
                        var itemOids = new List<OidConfig> { new OidConfig
                        {
                            Brand = item.Brand,
                            Oid = sItem,
                            Mode = item.Mode
                        } };
                        total += DataFunction.ConvertToInt64(GetValueByOid.GetValue(machineConfig, itemOids).FirstOrDefault()?.Value);
                    }
                    if (total > 0)
                    {
                        counter.colour_counter = total;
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
        /// Builds one report stamped with the local time as "yyyy-MM-dd HH:mm:ss" and fills its
        /// counters from a fresh GetCounter call.
        /// </summary>
        public override void UploadCounter(MachineConfig machineConfig)
        {
            SendDateReportData data = new SendDateReportData
            {
                deviceGroupId = machineConfig.MachineNo,
                customerId = machineConfig.CustomerId,
                reportTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            };

            Counter counter = GetCounter(machineConfig);
            data.blackWhiteCounter = counter.black_white_counter;
            // The single colour total is copied into the cyan, magenta and yellow fields alike.
            data.cyanCounter = counter.colour_counter;
            data.magentaCounter = counter.colour_counter;
            data.yellowCounter = counter.colour_counter;
            data.fifthCounter = counter.fifth_counter;

            // A failed send is only logged; nothing is retried here.
            var result = UploadHttpData.SendDateReport(data);
            if (!result.IsOk)
            {
                LogHelper.WriteLog("上报机器计数器数据失败：" + result.Message + " 机器数据：" + JsonConvert.SerializeObject(machineConfig));
            }
        }

        /// <summary>
        /// Compares the faults read now with those already sent for this machine, drops remembered
        /// ones that have cleared, and uploads only the new ones.
        /// </summary>
        public override void UploadException(MachineConfig machineConfig)
        {
            List<TableData> exceptionTable = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Exception);
            if (exceptionTable != null && exceptionTable.Count > 0)
            {
                int? machineStateCode = null;
                var machineStateTable = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.MachineState);
                // When several state rows come back, the highest value parsed as an integer is
                // attached to every fault code built in this call.
                if (machineStateTable.Count > 0)
                {
                    machineStateCode = machineStateTable.Max(c => Convert.ToInt32(c.Value));
                }
                List<SendFaultCode> currentFaultCodes = new List<SendFaultCode>();
                foreach (TableData item in exceptionTable)
                {
                    var sendFaultCode = new SendFaultCode
                    {
                        kernelBrand = machineConfig.Brand,
                        kernelType = machineConfig.Mode,
                        deviceGroupId = machineConfig.MachineNo,
                        customerId = machineConfig.CustomerId,
                        reportTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        machineStateCode = machineStateCode,
                        scCode = "",
                        jam_code = "",
                        stateDescribe = "",
                        sc_describe = "",
                        jamDescribe = "",
                        numCode=""
                    };
                    // Each row fills either jamDescribe or stateDescribe plus numCode, and
                    // CheckNumData then drops codes whose state is flagged in the lookup table.
                    GetNumCode(sendFaultCode, item);

                    if (CheckNumData(sendFaultCode)) currentFaultCodes.Add(sendFaultCode);
                }
                // The remembered list is created on first use and lives on ReadConfig, so it
                // outlives this call and is shared across machines, keyed by deviceGroupId.
                if (ReadConfig.hasSendFaultCodes == null)
                {
                    ReadConfig.hasSendFaultCodes = new List<SendFaultCode>();
                }
                // For each of the jam, scCode and state keys, a remembered entry of this machine
                // whose key plus numCode is absent from the current faults is removed, so a
                // cleared fault can be reported again if it returns.
                ReadConfig.hasSendFaultCodes.RemoveAll(c => !string.IsNullOrEmpty(c.jamDescribe) && c.deviceGroupId == machineConfig.MachineNo && !currentFaultCodes.Where(x => !string.IsNullOrEmpty(x.jamDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.jamDescribe + x.numCode).Contains(c.jamDescribe + c.numCode));
                ReadConfig.hasSendFaultCodes.RemoveAll(c => !string.IsNullOrEmpty(c.scCode) && c.deviceGroupId == machineConfig.MachineNo && !currentFaultCodes.Where(x => !string.IsNullOrEmpty(x.scCode) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.scCode + x.numCode).Contains(c.scCode + c.numCode));
                ReadConfig.hasSendFaultCodes.RemoveAll(c => !string.IsNullOrEmpty(c.stateDescribe)  && c.deviceGroupId == machineConfig.MachineNo && !currentFaultCodes.Where(x => !string.IsNullOrEmpty(x.stateDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.stateDescribe + x.numCode).Contains(c.stateDescribe + c.numCode));
                
                List<SendFaultCode> currentUploadFaultCodes = new List<SendFaultCode>();
                // A current fault is queued only if its key plus numCode is not already
                // remembered; a fault with both a jam and a state text could be queued once per
                // matching key.
                currentUploadFaultCodes.AddRange(currentFaultCodes.Where(c => !string.IsNullOrEmpty(c.jamDescribe) && c.deviceGroupId == machineConfig.MachineNo && !ReadConfig.hasSendFaultCodes.Where(x => !string.IsNullOrEmpty(x.jamDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.jamDescribe + x.numCode).Contains(c.jamDescribe + c.numCode)).ToList());
                currentUploadFaultCodes.AddRange(currentFaultCodes.Where(c => !string.IsNullOrEmpty(c.scCode) && c.deviceGroupId == machineConfig.MachineNo && !ReadConfig.hasSendFaultCodes.Where(x => !string.IsNullOrEmpty(x.scCode) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.scCode + x.numCode).Contains(c.scCode + c.numCode)).ToList());
                currentUploadFaultCodes.AddRange(currentFaultCodes.Where(c => !string.IsNullOrEmpty(c.stateDescribe)  && c.deviceGroupId == machineConfig.MachineNo && !ReadConfig.hasSendFaultCodes.Where(x => !string.IsNullOrEmpty(x.stateDescribe) && x.deviceGroupId == machineConfig.MachineNo).Select(x => x.stateDescribe + x.numCode).Contains(c.stateDescribe + c.numCode)).ToList());
                if (currentUploadFaultCodes.Count > 0)
                {
                    // Counters are read once and stamped on every queued fault, and only when at
                    // least one fault is queued.
                    var counter = GetCounter(machineConfig);
                    foreach (var faultCode in currentUploadFaultCodes)
                    {
                        faultCode.blackWhiteCounter = counter.black_white_counter;
                        faultCode.cyanCounter = counter.colour_counter;
                        faultCode.magentaCounter = counter.colour_counter;
                        faultCode.yellowCounter = counter.colour_counter;
                        faultCode.fifthCounter = counter.fifth_counter;
                        var result = UploadHttpData.SendFaultCode(faultCode);
                        if (result.IsOk)
                        {
                            // Only successfully sent codes are remembered, so a failed send is
                            // retried on the next call while the fault persists.
                            ReadConfig.hasSendFaultCodes.Add(faultCode);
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
                // With no fault rows at all, every remembered entry of this machine is cleared.
                ReadConfig.hasSendFaultCodes?.RemoveAll(c => c.deviceGroupId.Equals(machineConfig.MachineNo));
            }
        }

        /// <summary>
        /// Sends one toner report per bottle row, each carrying the bottle name from the row value,
        /// its level and the counter that matches the bottle's colour.
        /// </summary>
        public override void UploadPowder(MachineConfig machineConfig)
        {
            var counter = GetCounter(machineConfig);
            var powderBottles = GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Powder_Bottle);
            // A null or empty bottle list is only logged and nothing is uploaded.
            if (powderBottles == null || powderBottles.Count == 0)
            {
                LogHelper.WriteLog("机器查询不到粉瓶配置：" + JsonConvert.SerializeObject(machineConfig), true, machineConfig);
            }
            else
            {
                // The bottle OIDs are queried again here rather than reusing powderBottles.
                foreach (var powderItem in GetValueByOid.GetValue(machineConfig, ReadConfig.printerOidConfigs.Powder_Bottle))
                {
                    SendPowderData powderData = new SendPowderData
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
                    powderData.toneybottleName = powderItem.Value;
                    // The level is read with the bottle row's own OID combined with the Powder_Num
                    // config, tying each level to its bottle.
                    powderData.toneyNum = DataFunction.ConvertToInt64(GetValueByOid.GetValueByTwoOid(machineConfig, powderItem.Oid, ReadConfig.printerOidConfigs.Powder_Num).FirstOrDefault()?.Value);

                    #region 2020年8月19日（老款彩机改动）
                    if (machineConfig.ColourType == (int)MachineColourType.WhiteAndBlack)
                    {
                        //黑机只上传黑色，黑色=统计计数器(BW)
                        powderData.counter = counter.black_white_counter;
                    }
                    else
                    {
                        // The bottle name is matched against the MateValueConfigs entries of each
                        // bottle kind; a name matching neither kind falls to the colour counter.
                        if (DataFunction.IsMateValue(powderItem.Value, BaseObject.MateValueConfigs.FindAll(c=>c.Item == "黑色粉瓶")))
                        {
                            //黑色=统计计数器(BW)
                            powderData.counter = counter.black_white_counter;
                        }
                        else if (DataFunction.IsMateValue(powderItem.Value, BaseObject.MateValueConfigs.FindAll(c => c.Item == "第五色粉瓶")))
                        {
                            //第五色=统计计数器(第五色）
                            powderData.counter = counter.fifth_counter;
                        }
                        else
                        {
                            powderData.counter = counter.colour_counter;
                        }
                    }
                    #endregion

                    var result = UploadHttpData.SendPowerData(powderData);
                    if (!result.IsOk)
                    {
                        LogHelper.WriteLog("上报机器粉量数据失败：" + result.Message + " 机器数据：" + JsonConvert.SerializeObject(machineConfig));
                    }
                }
            }
        }

        /// <summary>
        /// Splits a value such as "X{12}Y" on both braces into "X", "12", "Y", takes "12" as
        /// numCode and stores "XY" as the description; without braces numCode stays as set by the
        /// caller.
        /// </summary>
        public void GetNumCode(SendFaultCode sendFaultCode, TableData exceptionData)
        {
            // Values containing the jam keyword go to jamDescribe, every other value to
            // stateDescribe, so a code built here has only one of the two set.
            if (exceptionData.Value.Contains("卡纸"))
            {
                var faults = exceptionData.Value.Split('{', '}');
                if (faults.Length > 1)
                {
                    sendFaultCode.numCode = faults[1];
                }
                // Removing the braced number rebuilds the text from numCode; when numCode is empty
                // this removes only a literal "{}".
                sendFaultCode.jamDescribe = exceptionData.Value.Replace("{" + sendFaultCode.numCode + "}", "");
            }
            else
            {
                var faults = exceptionData.Value.Split('{', '}');
                if(faults.Length > 1)
                {
                    sendFaultCode.numCode = faults[1];
                }
                sendFaultCode.stateDescribe = exceptionData.Value.Replace("{" + sendFaultCode.numCode + "}", "");
            }
        }

        /// <summary>
        /// Returns false to drop a code whose stateDescribe matches a table entry whose state is
        /// the fixed flag text, and true otherwise.
        /// </summary>
        private bool CheckNumData(SendFaultCode sendFaultCode)
        {
            // series holds model names separated by slashes, with empty pieces ignored, so "A/B/"
            // matches a kernelType of "A" or "B".
            var numDatas = FindNumDatas.Where(c => c.series.Split('/').Where(x=>!string.IsNullOrEmpty(x)).Contains(sendFaultCode.kernelType)).ToList();
            // When entries name this model, only they are checked, so an entry for another model
            // cannot drop the code.
            if (numDatas.Count > 0)
            {
                if (numDatas.Any(c => c.numData == sendFaultCode.stateDescribe && c.state == "是"))
                {
                    return false;
                }
                return true;
            }
            else
            {
                // Without model-specific entries the whole table is searched, whatever series its
                // entries list.
                if (FindNumDatas.Any(c => c.numData == sendFaultCode.stateDescribe && c.state == "是"))
                {
                    return false;
                }
                return true;
            }
        }
    }
}
