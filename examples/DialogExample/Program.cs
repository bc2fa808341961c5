/*
 * Builds the same sample layout into two dialogs, one derived from each base form, and places them
 * at x 0 and x 440. UninstallDialog is only shown modelessly. StyledDialog is passed to
 * Application.Run, whose message loop serves both windows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraLayout;

namespace DialogExample
{
    /// <summary>
    /// 显示两个对话框；关闭 BaseForm2 的对话框时程序结束
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            // Show returns at once, and this window relies on the message loop started on the next
            // line.
            new UninstallDialog { StartPosition = FormStartPosition.Manual, Location = new Point(440, 0) }.Show();
            Application.Run(new StyledDialog { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) });
        }

        /// <summary>
        /// 对话框的内容：按钮、文本框、文字、图片框（放在 group 里）、表格、嵌套布局
        /// </summary>
        public static LayoutControl CreateLayout(LayoutControlGroup group = null)
        {
            // Controls passed group (name field, label, picture and OK button) go under that
            // group, while the grid and nested layout stay top-level; with no group every item is
            // top-level.
            var layout = new LayoutControl { Dock = DockStyle.Fill };
            layout.AddItem("名称", new TextEdit { Name = "txtName", Text = "打印机 1", Width = 160 }, group);
            layout.AddItem("", new LabelControl { Text = "设置对话框示例", AutoSize = true }, group);
            layout.AddItem("图标", new PictureEdit { Size = new Size(32, 32) }, group);
            var grid = new GridControl { Size = new Size(260, 80), ColumnCount = 2 };
            grid.Columns[0].HeaderText = "品牌";
            grid.Columns[1].HeaderText = "型号";
            grid.Rows.Add("RICOH", "MP C3004");
            layout.AddItem("机器", grid);
            // A second LayoutControl holding the Cancel button, placed as a single control item of
            // the outer layout.
            var nested = new LayoutControl { Size = new Size(260, 40) };
            nested.AddItem("", new SimpleButton { Name = "btnCancel", Text = "取消" });
            layout.AddItem("嵌套", nested);
            layout.AddItem("", new SimpleButton { Name = "btnOk", Text = "确定" }, group);
            return layout;
        }
    }

    public class StyledDialog : PrinterMessageForm.BaseForm2
    {
        public StyledDialog()
        {
            Text = "BaseForm2 示例";
            ClientSize = new Size(420, 420);
            var group = new LayoutControlGroup { Text = "常规" };
            // The group is wrapped in a tab page, and the tab group is appended after
            // CreateLayout, so it comes after the grid and nested items in Content.Items.
            var tabs = new TabbedControlGroup();
            tabs.TabPages.Add(group);
            Content = Program.CreateLayout(group);
            Content.Items.Add(tabs);
            Controls.Add(Content);
            SetPopupForm();
        }

        public LayoutControl Content { get; }

        protected override bool NeedConfirmation()
        {
            return false;
        }
    }

    public class UninstallDialog : UninstallForm.BaseForm
    {
        public UninstallDialog()
        {
            Text = "UninstallForm.BaseForm 示例";
            ClientSize = new Size(420, 360);
            // No group is passed, so every item of this dialog is top-level.
            Content = Program.CreateLayout();
            Controls.Add(Content);
            SetPopupForm();
        }

        public LayoutControl Content { get; }
    }
}
