/*
 * Talks to the reporting server whose base address is in _ip. Each public call builds a URL from
 * _ip plus a path and sends it through HttpHelper as a GET or a JSON POST. The response text then
 * goes to GetReturnData, which reads the server's code/message/data envelope into an
 * ExecuteResult, and ReadConfig later deserializes that data. Most calls first check GetToken. The
 * QR and device calls go straight to the server.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace CommonUtils
{
    public static class UploadHttpData
    {
        /// <summary>
        /// Prefix of every request URL, set from the encrypted HTTP config by
        /// ReadConfig.GetHttpConfig; while it is null the URL is just the path.
        /// </summary>
        public static string _ip { get; set; }
        /// <summary>
        /// Set together with _ip by ReadConfig.GetHttpConfig.
        /// </summary>
        public static string _password { get; set; }
        public static string _user { get; set; }

        #region 加载token
        /// <summary>
        /// Returns IsOk true with Message null. The callers' token branches depend on this result,
        /// and SendMachineInfo and DownloadLatestFile append its Message, which as null adds
        /// nothing to the URL.
        /// </summary>
        public static ExecuteResult GetToken()
        {
            var result = new ExecuteResult()
            {
                IsOk = true,
            };
            return result;
        }
        #endregion

        #region 上传计数器信息

        /// <summary>
        /// 上传计数器信息
        /// </summary>
        /// <param name="sendDateReportData"></param>
        /// <returns>成功返回true，失败返回false</returns>
        public static ExecuteResult SendDateReport(SendDateReportData sendDateReportData)
        {
            var result = new ExecuteResult();
            // A report whose five counters are all zero or negative is refused here without
            // contacting the server.
            if (sendDateReportData.blackWhiteCounter <= 0 && sendDateReportData.cyanCounter <= 0 && sendDateReportData.fifthCounter <= 0 && sendDateReportData.yellowCounter <= 0 && sendDateReportData.magentaCounter <= 0)
            {
                result.IsOk = false;
                result.Message = "计数器全部为0，不上报";
                return result;
            }
            var tokenData = GetToken();

            if (!tokenData.IsOk){
                result.IsOk = false;
                result.Message = "获取token失败"+tokenData.Message;
                return result;
            }

            string url = _ip + "/api/iot-counter";
            HttpHelper http = new HttpHelper();

            // Newtonsoft uses the C# property names as JSON keys, so renaming a property of the
            // upload classes changes what the server receives.
            var sendDataJson = JsonConvert.SerializeObject(sendDateReportData);
            var sendResult = http.Post(url, sendDataJson, new List<string[]>());

            // The path given here only labels the log lines; the request URL was built above.
            GetReturnData(sendResult, result, "/api/iot-counter");
            return result;
        }
        #endregion

        #region 上传故障信息

        /// <summary>
        /// 上传故障信息
        /// </summary>
        /// <param name="sendFaultCodeData"></param>
        /// <returns></returns>
        public static ExecuteResult SendFaultCode(SendFaultCode sendFaultCodeData)
        {
            // Unlike SendDateReport there is no counter check, so fault reports are sent even with
            // all counters at zero.
            var result = new ExecuteResult();
            ExecuteResult tokenData = GetToken();
            if (!tokenData.IsOk)
            {
                result.IsOk = false;
                result.Message = "获取token失败" + tokenData.Message;
                return result;
            }

            string url = _ip  + "/api/iot-state";
            HttpHelper http = new HttpHelper();

            var sendDataJson = JsonConvert.SerializeObject(sendFaultCodeData);
            var sendResult = http.Post(url, sendDataJson, new List<string[]>());

            GetReturnData(sendResult, result, "/api/iot-state");
            return result;
        }
        #endregion

        #region 上传粉盒信息
        public static ExecuteResult SendPowerData(SendPowderData sendPowderData)
        {
            // Same sequence as SendFaultCode: token check, serialize, POST, then GetReturnData.
            var result = new ExecuteResult();
            var tokenData = GetToken();

            if (!tokenData.IsOk)
            {
                result.IsOk = false;
                result.Message = "获取token失败"+tokenData.Message;
                return result;
            }

            string url = _ip + "/api/iot-powder";
            HttpHelper http = new HttpHelper();

            var sendDataJson = JsonConvert.SerializeObject(sendPowderData);
            var sendResult = http.Post(url, sendDataJson, new List<string[]>());

            GetReturnData(sendResult, result, "/api/iot-powder");
            return result;
        }

        #endregion

        #region 上传机型信息
        public static ExecuteResult SendMachineInfo(SendMachineInfo sendMachineInfo)
        {
            var result = new ExecuteResult();
            var tokenData = GetToken();

            if (!tokenData.IsOk)
            {
                result.IsOk = false;
                result.Message = "获取token失败"+tokenData.Message;
                return result;
            }

            // Uses a different path family from the /api calls and adds a token query parameter;
            // with GetToken's null Message the URL ends in "?token=".
            string url = _ip + "/seeyon/rest/dataReportResources/updateMachineInfo" + "?token=" + tokenData.Message;
            HttpHelper http = new HttpHelper();

            var sendDataJson = JsonConvert.SerializeObject(sendMachineInfo);
            var sendResult = http.Post(url, sendDataJson, new List<string[]>());

            // With an empty apiName, error log lines for this call name no interface.
            GetReturnData(sendResult, result, "");
            return result;
        }
        #endregion

        #region 获取数码代码配置接口
        /// <summary>
        /// ReadConfig.GetFindNumDatas deserializes this data into FindNumDatas and keeps the old
        /// list when IsOk is false.
        /// </summary>
        public static ExecuteResult GetFindNumData()
        {
            var result = new ExecuteResult();
            var tokenData = GetToken();

            if (!tokenData.IsOk)
            {
                result.IsOk = false;
                result.Message = "获取token失败" + tokenData.Message;
                return result;
            }

            string url = _ip +  "/api/iot-numeric-code/list" ;
            HttpHelper http = new HttpHelper();
            var getResult = http.Get(url, null);

            GetReturnData(getResult, result, "/api/iot-numeric-code/list");
            return result;
        }
        #endregion

        #region 获取OID的值接口
        /// <summary>
        /// Feeds ReadConfig.GetOidData, which keeps the previous printerOidConfigs when this call
        /// fails.
        /// </summary>
        public static ExecuteResult FindOidData()
        {
            var result = new ExecuteResult();
            var tokenData = GetToken();

            if (!tokenData.IsOk)
            {
                result.IsOk = false;
                result.Message = "获取token失败" + tokenData.Message;
                return result;
            }

            string url = _ip +  "/api/iot-oid-config/list";
            HttpHelper http = new HttpHelper();
            var getResult = http.Get(url, null);

            GetReturnData(getResult, result, "/api/iot-oid-config/list");
            return result;
        }
        #endregion

        #region 获取取值配置接口
        /// <summary>
        /// Feeds ReadConfig.GetValueConfig, whose list IsMateValue later matches text against.
        /// </summary>
        public static ExecuteResult FindValueConfig()
        {
            var result = new ExecuteResult();
            var tokenData = GetToken();

            if (!tokenData.IsOk)
            {
                result.IsOk = false;
                result.Message = "获取token失败" + tokenData.Message;
                return result;
            }

            string url = _ip +  "/api/iot-configure/list";
            HttpHelper http = new HttpHelper();
            var getResult = http.Get(url, null);

            GetReturnData(getResult, result, "/api/iot-configure/list");
            return result;
        }
        #endregion

        #region 请求指定客户的设备参数
        /// <summary>
        /// customCode becomes the last path segment, and ReadConfig.FindCustomConfig turns the data
        /// into CustomTime.
        /// </summary>
        public static ExecuteResult FindCustomConfig(string customCode)
        {
            var result = new ExecuteResult();
            var tokenData = GetToken();

            if (!tokenData.IsOk)
            {
                result.IsOk = false;
                result.Message = "获取token失败" + tokenData.Message;
                return result;
            }

            string url = _ip +  "/api/iotTimeConfig/"+customCode;
            HttpHelper http = new HttpHelper();
            var getResult = http.Get(url, null);

            GetReturnData(getResult, result, "/api/iotTimeConfig/" + customCode);
            return result;
        }
        #endregion


        #region 请求安装客户端最新的版本号2=安装客户端,1=报表工具
        public static ExecuteResult FindLatestVersion()
        {
            var result = new ExecuteResult();
            var tokenData = GetToken();

            if (!tokenData.IsOk)
            {
                result.IsOk = false;
                result.Message = "获取token失败" + tokenData.Message;
                return result;
            }

            // Only the trailing path segment differs from FindFormLatestVersion; both replies go
            // through GetReturnData the same way.
            string url = _ip + "/api/iot-install-software/getLatestVersion/2";
            HttpHelper http = new HttpHelper();
            var getResult = http.Get(url, null);

            GetReturnData(getResult, result, "/api/iot-install-software/getLatestVersion/2");
            return result;
        }
        #endregion

        #region 请求报表工具最新的版本号2=安装客户端,1=报表工具
        public static ExecuteResult FindFormLatestVersion()
        {
            var result = new ExecuteResult();
            var tokenData = GetToken();

            if (!tokenData.IsOk)
            {
                result.IsOk = false;
                result.Message = "获取token失败" + tokenData.Message;
                return result;
            }

            string url = _ip + "/api/iot-install-software/getLatestVersion/1";
            HttpHelper http = new HttpHelper();
            var getResult = http.Get(url, null);

            GetReturnData(getResult, result, "/api/iot-install-software/getLatestVersion/1");
            return result;
        }
        #endregion

        #region 安装客户端最新的文件
        public static ExecuteResult DownloadLatestFile(string url,string downloadPath)
        {
            var result = new ExecuteResult();
            var tokenData = GetToken();

            if (!tokenData.IsOk)
            {
                result.IsOk = false;
                result.Message = "获取token失败" + tokenData.Message;
                return result;
            }
            // The token text is appended directly to the given url.
            url += tokenData.Message;
            HttpHelper http = new HttpHelper();
            http.DownloadFile(url, downloadPath);
            // Success is judged only by a file existing at downloadPath afterwards; no server
            // envelope is parsed, and exceptions from HttpHelper are not caught here.
            result.IsOk = System.IO.File.Exists(downloadPath);
            return result;
        }
        #endregion

        #region 上传异常日志信息
        public static ExecuteResult AddLogReport(ExceptionLog exceptionLog)
        {
            var result = new ExecuteResult();

            ExecuteResult tokenData = GetToken();
            if (!tokenData.IsOk)
            {
                result.IsOk = false;
                result.Message = "获取token失败" + tokenData.Message;
                return result;
            }

            string url = _ip  + "/api/iot-exception-log";
            HttpHelper http = new HttpHelper();
            var sendDataJson = JsonConvert.SerializeObject(exceptionLog);
            // Same POST flow as the other uploads, for an exception log.
            var sendResult = http.Post(url, sendDataJson, new List<string[]>());
            GetReturnData(sendResult, result, "/api/iot-exception-log");
            return result;
        }
        #endregion

        /// <summary>
        /// 生成二维码
        /// </summary>
        /// <returns></returns>
        public static ExecuteResult CreateQr() 
        {
            // This call and the QR, polling and device calls below skip GetToken.
            var result = new ExecuteResult();

            string url = _ip + "/api/qr-exe/createQr";
            HttpHelper http = new HttpHelper();
            var getResult = http.Get(url, null);

            GetReturnData(getResult, result, "/api/qr-exe/createQr");
            return result;
        }

        /// <summary>
        /// 二维码状态查询接口
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public static ExecuteResult PollingQuery(string uid) 
        {
            var result = new ExecuteResult();

            // uid becomes the last path segment; a failed call leaves IsOk false with the server's
            // message or the raw response.
            string url = _ip + "/api/qr-exe/pollingQuery/"+ uid;
            HttpHelper http = new HttpHelper();
            var getResult = http.Get(url, null);

            GetReturnData(getResult, result, "/api/qr-exe/pollingQuery/" + uid);
            return result;
        }

        /// <summary>
        /// 查询设备信息
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public static ExecuteResult GetDeviceList(string customerId) 
        {
            var result = new ExecuteResult();
            string url = _ip + "/api/qr-exe/getDeviceList/"+ customerId;
            HttpHelper http = new HttpHelper();
            var getResult = http.Get(url, null);

            GetReturnData(getResult, result, "/api/qr-exe/getDeviceList/" + customerId);
            // On failure Value is left as GetReturnData set it; on success the data is read again
            // as typed DeviceList items.
            if (!result.IsOk)
            {
                return result;
            }
            // result.Value is the data JToken here, and ToString gives its JSON text.
            var resultData = JsonConvert.DeserializeObject<List<DeviceList>>(result.Value.ToString());
            foreach (var data in resultData) {
                // productInfo is split at '/' into Brand and Mode, so "A/B100" gives Brand "A" and
                // Mode "B100". Text after a second '/' is dropped, and a value without '/' throws
                // here, as does a null deviceGroup below.
                var brandAndMode = data.productInfo.Split('/');
                data.Brand = brandAndMode[0];
                data.Mode = brandAndMode[1];
                // colorType "1701" maps to 黑白机 and every other value, null included, to 彩机.
                data.ColourTypeStr = data.colorType== "1701"? "黑白机" : "彩机";
                data.groupName = data.deviceGroup.label;
            }
            // Value changes from a JToken to List<DeviceList>, so callers read this result
            // differently from the other calls.
            result.Value = resultData;
            return result;
        }

        public static ExecuteResult BindDeviceList(string param)
        {
            var result = new ExecuteResult();
            // param is sent as the body text as given. Exceptions from HttpHelper are logged with
            // their stack trace and returned as IsOk false with no Message.
            try {
                string url = _ip + "/api/qr-exe/bindDevice";
                HttpHelper http = new HttpHelper();
                var getResult = http.Post(url, param, null);

                GetReturnData(getResult, result, "/api/qr-exe/bindDevice");
                return result;
            }
            catch(Exception ex){
                Console.WriteLine(ex);
                LogHelper.WriteLog("绑定设备接口报错：" + ex.StackTrace);
                result.IsOk = false;
                return result;
            }
        }
        /// <summary>
        /// 处理请求接口返回内容
        /// </summary>
        /// <param name="result">返回结果集</param>
        /// <param name="executeResult">执行结果</param>
        private static void GetReturnData(string result, ExecuteResult executeResult, string apiName)
        {
            try
            {
                JObject returnJson = JObject.Parse(result);
                // Code 200 means success. Value is set only when a data key exists and otherwise
                // stays as it was, null for a new result. For any other code, Message comes from
                // the message key and is logged with apiName.
                if (Convert.ToInt32(returnJson["code"].ToString()) == 200)
                {
                    executeResult.IsOk = true;
                    JToken token;
                    if (returnJson.TryGetValue("data", out token))
                    {
                        executeResult.Value = token;
                    }
                }
                else
                {
                    executeResult.IsOk = false;
                    executeResult.Message = returnJson["message"].ToString();
                    LogHelper.WriteLog("调用接口" + apiName + "返回错误:" + executeResult.Message);
                }
            }
            catch (Exception)
            {
                // Anything that cannot be read ends here, such as non-JSON text, a null response,
                // or a missing code or message key; the raw response text is kept as Message for
                // both the log and the caller.
                executeResult.IsOk = false;
                executeResult.Message = result;
                LogHelper.WriteLog("调用接口" + apiName + "遇到错误:" + executeResult.Message);
            }
        }
    }
    #region 客户端上传对象

    /// <summary>
    /// Counter report posted by SendDateReport; its five counters decide whether it is sent at all.
    /// </summary>
    public class SendDateReportData
    {
        public string customerId { get; set; }
        public string deviceGroupId
        {
            get;
            set;
        }
        public long blackWhiteCounter { get; set; }
        public long cyanCounter { get; set; }
        public long magentaCounter { get; set; }
        public long yellowCounter { get; set; }
        public long fifthCounter { get; set; }
        public string reportTime { get; set; }
    }

    /// <summary>
    /// Fault report posted by SendFaultCode; a null machineStateCode is serialized as a JSON null.
    /// </summary>
    public class SendFaultCode
    {
        public string kernelBrand { get; set; }
        public string kernelType { get; set; }
        public string customerId { get; set; }

        public string deviceGroupId
        {
            get;
            set;
        }

        /// <summary>
        /// 黑白计数器
        /// </summary>
        public long blackWhiteCounter { get; set; }

        /// <summary>
        /// 青色计数器
        /// </summary>
        public long cyanCounter { get; set; }

        /// <summary>
        /// 洋红计数器
        /// </summary>
        public long magentaCounter { get; set; }

        /// <summary>
        /// 黄色计数器
        /// </summary>
        public long yellowCounter { get; set; }

        /// <summary>
        /// 第五行计数器
        /// </summary>
        public long fifthCounter { get; set; }

        /// <summary>
        /// 设备SC码
        /// </summary>
        public string scCode { get; set; }

        /// <summary>
        /// 设备卡纸码
        /// </summary>
        public string jam_code { get; set; }

        /// <summary>
        /// 设备状态码
        /// </summary>
        public int? machineStateCode { get; set; }

        /// <summary>
        /// 设备状态描述
        /// </summary>
        public string stateDescribe { get; set; }

        /// <summary>
        /// sc描述
        /// </summary>
        public string sc_describe { get; set; }

        /// <summary>
        /// 卡纸描述
        /// </summary>
        public string jamDescribe { get; set; }

        public string numCode { get; set; }

        public string reportTime { get; set; }
    }

    /// <summary>
    /// Toner report posted by SendPowerData.
    /// </summary>
    public class SendPowderData
    {
        public string customerId { get; set; }
        public string deviceGroupId
        {
            get;
            set;
        }
        /// <summary>
        /// 粉盒名称
        /// </summary>
        public string toneybottleName { get; set; }

        /// <summary>
        /// 剩余比例 这里是指粉盒的百分比数值。数值为50，即50%，已经不是0.5
        /// </summary>
        public long toneyNum { get; set; }
        /// <summary>
        /// 粉盒更换计数器
        /// </summary>
        public long counter { get; set; }

        public long blackWhiteCounter { get; set; }

        public long cyanCounter { get; set; }

        public string reportTime { get; set; }
    }

    /// <summary>
    /// Machine info posted by SendMachineInfo; the snake_case names here are sent to the server
    /// exactly as written.
    /// </summary>
    public class SendMachineInfo
    {
        public string brand { get; set; }

        public string mode { get; set; }

        /// <summary>
        /// 设备IP
        /// </summary>
        public string ip_address { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public int port { get; set; }

        /// <summary>
        /// 电压 AC
        /// </summary>
        public string voltage { get; set; }

        /// <summary>
        /// 打印速度
        /// </summary>
        public int print_speed { get; set; }

        /// <summary>
        /// 跳转OID
        /// </summary>
        public string dev_oid { get; set; }

        /// <summary>
        /// 1701 为黑白机，1702为彩色机
        /// </summary>
        public int clour_type { get; set; }

        public string machine_sn { get; set; }

        /// <summary>
        /// 服务号码
        /// </summary>
        public string service_number { get; set; }
        /// <summary>
        /// 机器编号
        /// </summary>
        public string machine_number { get; set; }

        /// <summary>
        /// 上报时间
        /// </summary>
        public string report_time { get; set; }
    }

    public class InstallMachineData
    {
        public string customCode { get; set; }

        public bool isDetection { get; set; }

        public List<ResultMachine> machineList { get; set; }
    }

    public class ResultMachine
    {
        public string brand { get; set; }

        public string mode { get; set; }

        public string code { get; set; }

        public string machine_number { get; set; }

        public long? black_white_counter { get; set; }

        public long? colour_counter { get; set; }

        public string service_number { get; set; }

        public bool isInstall { get; set; }
    }

    public class CustomCode
    {
        public string customCode { get; set; }
    }

    /// <summary>
    /// Exception log posted by AddLogReport; port is text here, while SendMachineInfo sends an int.
    /// </summary>
    public class ExceptionLog
    {
        public string customerId { get; set; }

        public string ipAddress { get; set; }

        public string port { get; set; }

        public string exceptionDescribe { get; set; }

        public string brand { get; set; }

        public string mode { get; set; }

        public string report_time { get; set; }
    }
    #endregion

    public class CreateQrData
    {
        public string uid { get; set; }

        public int isSecond { get; set; }

        public string base64 { get; set; }
    }

    public class PollingQueryData
    {
        public string uid { get; set; }

        /// <summary>
        /// 二维码扫码状态，1：未通知；2：已扫描待确认；3：已确认
        /// </summary>
        public string status { get; set; }

        /// <summary>
        /// 客户ID
        /// </summary>
        public string customerId { get; set; }
    }

    /// <summary>
    /// Device entry built by GetDeviceList. id through colorType come from the server's data.
    /// Brand, Mode, ColourTypeStr and groupName are filled afterwards from productInfo, colorType
    /// and deviceGroup, replacing any value the JSON carried.
    /// </summary>
    public class DeviceList
    {
        public string id { get; set; }

        public string customerId { get; set; }

        public ValueLabel deviceGroup { get; set; }

        public string macNumber { get; set; }

        public string productInfo { get; set; }

        public long? blackWhiteCounter { get; set; }

        public long? colorCounter { get; set; }

        public DateTime? updatedAt { get; set; }

        public string colorType { get; set; }

        public string Brand { get; set; }


        public string Mode { get; set; }

        public string ColourTypeStr { get; set; }

        public string groupName { get; set; }

        /// <summary>
        /// 1=未确认，2=已确认
        /// </summary>
        public string bindState { get; set; }
    }

    public class BindDeviceData {
        /// <summary>
        /// 扫码时间
        /// </summary>
        public string bindTime { get; set; }

        public string customerId { get; set; }

        /// <summary>
        /// 设备机组ID
        /// </summary>
        public string deviceGroupId { get; set; }

        /// <summary>
        /// 设备MAC地址
        /// </summary>
        public string macCode { get; set; }

        /// <summary>
        /// 设备品牌
        /// </summary>
        public string brand { get; set; }

        /// <summary>
        /// 设备型号
        /// </summary>
        public string mode { get; set; }

        /// <summary>
        /// 设备序列号
        /// </summary>
        public string machineSn { get; set; }
    }


    /// <summary>
    /// Public fields, not properties; Newtonsoft still fills them, and GetDeviceList uses label as
    /// the group name.
    /// </summary>
    public class ValueLabel {
        public string value;
        public string label;
    }

}
