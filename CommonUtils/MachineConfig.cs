/*
 * Three property-only data classes with no behavior or validation. LogHelper.WriteLog reads a
 * MachineConfig's Brand, Mode, IpAddress and Port to fill an uploaded exception record, and skips
 * the upload when the config is null.
 */
namespace CommonUtils
{
    public class MachineConfig
    {
        public string Brand { get; set; }
        public string Mode { get; set; }
        public string IpAddress { get; set; }
        /// <summary>
        /// An int, so an unset port stays 0 and LogHelper uploads it as the text "0".
        /// </summary>
        public int Port { get; set; }
        public string MachineNo { get; set; }
        public string CustomerId { get; set; }
        public string MachineSn { get; set; }
        public int Speed { get; set; }
        public string DevOid { get; set; }
        public int ColourType { get; set; }
        public int Voltage { get; set; }
        /// <summary>
        /// Nothing here keeps this text in step with the numeric ColourType.
        /// </summary>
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
    /// These three counters are independent; MachineConfig carries only the first two.
    /// </summary>
    public class Counter
    {
        public long black_white_counter { get; set; }
        public long colour_counter { get; set; }
        public long fifth_counter { get; set; }
    }

    public class MateValueConfig
    {
        public string Brand { get; set; }
        public string Item { get; set; }
        public string Value { get; set; }
        public string Way { get; set; }
        public string Remark { get; set; }
    }
}
