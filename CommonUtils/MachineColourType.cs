/*
 * Colour class of a machine, with the numeric values fixed at 0 and 1.
 */
namespace CommonUtils
{
    /// <summary>
    /// 机器颜色类型
    /// </summary>
    public enum MachineColourType
    {
        WhiteAndBlack = 0,
        Color = 1
    }
}
