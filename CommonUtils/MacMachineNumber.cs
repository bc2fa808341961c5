/*
 * Plain holder pairing a Mac string with a MachineNumber string.
 */
namespace CommonUtils
{
    public class MacMachineNumber
    {
        public string Mac { get; set; }
        public string MachineNumber { get; set; }
    }
}
