/*
 * Attaches a display name to an enum member; AttributeUsage allows it only on fields, which is
 * what enum members are.
 */
using System;

namespace CommonUtils
{
    /// <summary>
    /// 枚举项的中文名称
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ChineseNameAttribute : Attribute
    {
        public ChineseNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
