/*
 * Printer brands. Each member carries a Description text and a ChineseName attribute; XEROX,
 * XEROX2 and FUJIFILM share one Chinese name while keeping distinct Description texts.
 */
using System.ComponentModel;

namespace CommonUtils.BrandObject
{
    public enum Brand
    {
        [Description("RICOH"), ChineseName("理光")]
        RICOH,
        // 柯美打印机品牌
        [Description("KONICA MINOLTA"), ChineseName("柯美")]
        KONICA,
        // 施乐打印机品牌
        [Description("FUJI XEROX"), ChineseName("施乐")]
        XEROX,
        // 佳能打印机品牌
        [Description("CANON"), ChineseName("佳能")]
        CANON,
        // 施乐打印机品牌
        [Description("Xerox"), ChineseName("施乐")]
        XEROX2,
        // 施乐打印机品牌
        [Description("FUJIFILM"), ChineseName("施乐")]
        FUJIFILM,
        [Description("EPSON"), ChineseName("爱普生")]
        EPSON,
    }
}
