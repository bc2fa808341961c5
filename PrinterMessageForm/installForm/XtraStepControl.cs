using System.Windows.Forms;

namespace PrinterMessageForm.installForm
{
    /// <summary>
    /// 安装步骤控件（BaseForm2 只判断类型）
    /// </summary>
    public class XtraStepControl : Control
    {
    }
}
