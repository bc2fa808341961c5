using System;

namespace CommonUtils
{
    public enum PostDataType
    {
        /// <summary>
        /// 字符串类型，通过PostData参数传值
        /// </summary>
        String,
        /// <summary>
        /// Byte类型，通过PostDataByte参数传值
        /// </summary>
        Byte,
        /// <summary>
        /// 文件类型，通过FilePath包含文件路径
        /// </summary>
        FilePath
    }
}
