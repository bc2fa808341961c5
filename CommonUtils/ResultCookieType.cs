using System;

namespace CommonUtils
{
    public enum ResultCookieType
    {
        /// <summary>
        /// 仅返回字符串类型的cookie
        /// </summary>
        String,
        /// <summary>
        /// CookieCollection格式的Cookie集合同时也支持String类型的cookie
        /// </summary>
        CookieCollection
    }
}
