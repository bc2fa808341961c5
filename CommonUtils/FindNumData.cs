namespace CommonUtils
{
    public class FindNumData
    {
        /// <summary>
        /// 数码代码
        /// </summary>
        public string numCode { get; set; }
       
        /// <summary>
        /// 品牌
        /// </summary>
        public string brand { get; set; }
       
        /// <summary>
        /// 系列
        /// </summary>
        public string series { get; set; }
      
        /// <summary>
        /// 数码数据
        /// </summary>
        public string numData { get; set; }
       
        /// <summary>
        /// 状态
        /// </summary>
        public string state { get; set; }
       
        /// <summary>
        ///数据描述
        /// </summary>
        public string dataDescribe { get; set; }
        
        /// <summary>
        /// 故障码
        /// </summary>
        public string faultCode { get; set; }
        
        /// <summary>
        /// 纸张代码
        /// </summary>
        public string paperCode { get; set; }
        
        /// <summary>
        /// 故障描述
        /// </summary>
        public string fault_describe { get; set; }
    }
}
