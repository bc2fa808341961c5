// 替身：DevExpress.Utils（DevExpress WinForms 不可得），只含本项目用到的类型与成员。
using System.Drawing;

namespace DevExpress.Utils
{
    public enum HorzAlignment { Default, Near, Center, Far }

    public enum DefaultBoolean { True, False, Default }

    public enum Locations { Default, Left, Top, Right, Bottom }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
    }

    public class AppearanceObject
    {
        /// <summary>
        /// Unlike DevExpress, setting Font does not set Options.UseFont.
        /// </summary>
        public Font Font { get; set; } = System.Windows.Forms.Control.DefaultFont;
        public TextOptions TextOptions { get; } = new TextOptions();
    }
}
