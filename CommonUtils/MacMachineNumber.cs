/*
 * Pairs a MAC string with a machine number string, both plain text.
 */
namespace CommonUtils
{
    public class MacMachineNumber
    {
        public string Mac { get; set; }
        public string MachineNumber { get; set; }
    }
}
