namespace CommonUtils
{
    public class CustomTime
    {
        /// <summary>
        /// 拍表次数
        /// </summary>
        public double uploadCounterTime { get; set; }
        /// <summary>
        /// 异常信息
        /// </summary>
        public double uploadExceptionTime { get; set; }
        /// <summary>
        /// 耗材信息
        /// </summary>
        public double uploadPowerTime { get; set; }
        /// <summary>
        /// 机器信息
        /// </summary>
        public double uploadMachineMsgTime { get; set; }
        /// <summary>
        /// 检测并上传机器服务的时间
        /// </summary>
        public double checkServiceTime { get; set; }

    }
}
