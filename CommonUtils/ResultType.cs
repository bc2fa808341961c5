using System;

namespace CommonUtils
{
    public enum ResultType
    {
        /// <summary>
        /// 字符串类型，返回html
        /// </summary>
        String,
        /// <summary>
        /// Byte类型
        /// </summary>
        Byte
    }
}
