// 替身：DevExpress.XtraEditors（DevExpress WinForms 不可得），建在 System.Windows.Forms 上，只含本项目用到的类型与成员。
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
    }

    public static class XtraMessageBox
    {
        /// <summary>
        /// Shows the standard WinForms MessageBox, whereas DevExpress's XtraMessageBox shows its
        /// own skinned dialog.
        /// </summary>
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons)
        {
            return MessageBox.Show(owner, text, caption, buttons);
        }
    }

    public enum ImageAlignToText { None, LeftCenter, RightCenter, TopCenter, BottomCenter }

    public class SimpleButtonImageOptions
    {
        private readonly SimpleButton owner;

        internal SimpleButtonImageOptions(SimpleButton owner)
        {
            this.owner = owner;
        }

        public Image Image
        {
            get { return owner.Image; }
            set { owner.Image = value; }
        }

        public ImageAlignToText ImageToTextAlignment
        {
            get { return owner.ImageToText; }
            set
            {
                owner.ImageToText = value;
                owner.TextImageRelation = value == ImageAlignToText.RightCenter ? TextImageRelation.TextBeforeImage
                    : value == ImageAlignToText.TopCenter ? TextImageRelation.ImageAboveText
                    : value == ImageAlignToText.BottomCenter ? TextImageRelation.TextAboveImage
                    : TextImageRelation.ImageBeforeText;
            }
        }
    }

    public class SimpleButton : Button
    {
        public SimpleButton()
        {
            ImageOptions = new SimpleButtonImageOptions(this);
        }

        internal ImageAlignToText ImageToText { get; set; }

        public SimpleButtonImageOptions ImageOptions { get; }
    }

    public class RepositoryItemTextEdit
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    public class TextEdit : TextBox
    {
        public RepositoryItemTextEdit Properties { get; } = new RepositoryItemTextEdit();

        /// <summary>
        /// HAlignment is copied to TextAlign only when layout runs, so a later change has no effect
        /// until the next layout pass; DevExpress's TextEdit applies appearance changes without
        /// waiting for layout.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            HorzAlignment align = Properties.Appearance.TextOptions.HAlignment;
            TextAlign = align == HorzAlignment.Far ? HorizontalAlignment.Right
                : align == HorzAlignment.Center ? HorizontalAlignment.Center : HorizontalAlignment.Left;
            base.OnLayout(levent);
        }
    }

    public class LabelControl : Label
    {
    }

    public class PictureEdit : PictureBox
    {
    }

    public class RepositoryItemProgressBar : ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    /// <summary>
    /// 进度条：EditValue 为进度（0-100）
    /// </summary>
    public class ProgressBarControl : ProgressBar
    {
        public RepositoryItemProgressBar Properties { get; } = new RepositoryItemProgressBar();

        public object EditValue
        {
            get { return Value; }
            set { Value = System.Convert.ToInt32(value); }
        }
    }
}

namespace DevExpress.XtraEditors.Drawing
{
    /// <summary>
    /// 本项目只引用这个命名空间
    /// </summary>
    internal static class DrawingNamespace
    {
    }
}

namespace DevExpress.XtraTab
{
    /// <summary>
    /// 本项目只引用这个命名空间
    /// </summary>
    internal static class XtraTabNamespace
    {
    }
}
