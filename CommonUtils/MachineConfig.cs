/*
 * Plain data types for one monitored machine, its page counters, and brand-specific value
 * mappings; none of them carries behaviour.
 */
namespace CommonUtils
{
    /// <summary>
    /// LogHelper.WriteLog copies Brand, Mode, IpAddress and Port from this type into each uploaded
    /// error, with Port turned into text.
    /// </summary>
    public class MachineConfig
    {
        public string Brand { get; set; }
        public string Mode { get; set; }
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public string MachineNo { get; set; }
        public string CustomerId { get; set; }
        public string MachineSn { get; set; }
        public int Speed { get; set; }
        public string DevOid { get; set; }
        public int ColourType { get; set; }
        public int Voltage { get; set; }
        public string ColourTypeStr { get; set; }
        public string Mac { get; set; }
        public long black_white_counter { get; set; }
        public long colour_counter { get; set; }
        public string code { get; set; }
        public bool isInstall { get; set; }
        public int sort { get; set; }
        public string bindMachine { get; set; }
        public string groupName { get; set; }
    }

    /// <summary>
    /// Holds fifth_counter in addition to the two counters that MachineConfig also has;
    /// MachineConfig has no field for it.
    /// </summary>
    public class Counter
    {
        public long black_white_counter { get; set; }
        public long colour_counter { get; set; }
        public long fifth_counter { get; set; }
    }

    /// <summary>
    /// All five fields are strings, so Value keeps any number as text.
    /// </summary>
    public class MateValueConfig
    {
        public string Brand { get; set; }
        public string Item { get; set; }
        public string Value { get; set; }
        public string Way { get; set; }
        public string Remark { get; set; }
    }
}
