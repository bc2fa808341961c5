namespace CommonUtils
{
    /// <summary>
    /// SNMP 读到的一行：OID 与它的值（文本）
    /// </summary>
    public class TableData
    {
        public string Oid { get; set; }
        public string Value { get; set; }
    }
}
