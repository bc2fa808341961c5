using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Windows.Forms;
using DevExpress.Utils;

namespace PrinterMessageForm
{
    public class BaseForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Static, so these flags are shared by every window derived from this class rather than
        /// kept per window.
        /// </summary>
        public static bool isLast = false;
        private static bool isClosing;
        /// <summary>
        /// Never reset once set, so after one "Yes" every later close skips the prompt and is
        /// allowed.
        /// </summary>
        private static bool isConfirmClose = false;
        public static bool isHelpForm = false;
        private const string pipeName = "MyAppControlPipe";

        private System.ComponentModel.IContainer components = null;

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // When CloseAllForms closes the other windows, each one re-enters here; isClosing
            // makes their nested calls return at once, and isConfirmClose is already true, so they
            // close without cancelling.
            if (NeedConfirmation())
            {
                CloseAllForms();
                // If isLast was set, CloseAllForms returns without asking, so the close goes ahead
                // only when an earlier "Yes" already set isConfirmClose.
                if (!isConfirmClose)
                {
                    e.Cancel = true; // 取消窗体的关闭  
                }
            }
            if(!isHelpForm && !e.Cancel)
            {
                SendCloseCommand();
            }
            // The help flag suppresses the pipe message for a single close only and is cleared
            // even when the close was cancelled.
            isHelpForm = false;
        }

        private static void SendCloseCommand()
        {
            try
            {
                // The "." server name means the pipe on the local machine; the pipe is write-only,
                // so this side only sends.
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    // Connect waits at most one second for the other end of the pipe; with nobody
                    // listening, its TimeoutException lands in the catch below.
                    pipeClient.Connect(1000);
                    using (StreamWriter writer = new StreamWriter(pipeClient))
                    {
                        writer.WriteLine("Close");
                        writer.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure to connect or write is only printed, so the window still closes.
                Console.WriteLine("关闭原始主程序失败：" + ex.Message);
            }
        }

        protected void CloseAllForms()
        {
            if (isLast) return;

            // Guards against re-entry while the windows closed below run their own OnFormClosing.
            if (isClosing)
            {
                return;
            }
            isClosing = true;

            if (NeedConfirmation() && XtraMessageBox.Show(this, "安装程序未完成安装，如果您现在退出，您的程序将不能安装。\n您可以以后再运行安装程序完成安装。\n退出安装程序吗？", "退出安装程序", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                // Clearing the guard when the user answers No lets a later close ask again.
                isClosing = false;
                return;
            }
            isConfirmClose = true;
            // 关闭所有 Form，但忽略当前 Form
            List<Form> formsToClose = new List<Form>();
            // Copying to a list first is needed because each Close removes its form from
            // Application.OpenForms, which would break a direct loop over it.
            foreach (Form form in Application.OpenForms)
            {
                if (form != this) // 跳过当前表单
                    formsToClose.Add(form);
            }
            foreach (Form form in formsToClose)
            {
                form.Close();
            }
            isClosing = false;
        }

        /// <summary>
        /// Subclasses return false to close without a prompt and without cancelling.
        /// </summary>
        protected virtual bool NeedConfirmation()
        {
            return true;
        }
        protected void SetPopupForm()
        {
            // 设置窗体的起始位置为屏幕中央
            this.StartPosition = FormStartPosition.CenterScreen;
            // 关闭窗体的最大化按钮
            this.MaximizeBox = false;
            // 加载程序文件的ico图标
            // The icon file is loaded from an img folder next to the program, and the constructor
            // throws if it is missing.
            this.Icon = new Icon(System.AppDomain.CurrentDomain.BaseDirectory + "img\\logo.ico");
            // 遍历窗体的每个控件
            foreach (Control control in this.Controls)
            {
                // 判断控件类型
                if (control is LayoutControl)
                {
                    // Only top-level controls and the direct children of a Panel are searched
                    // here; deeper layouts are reached through the recursion in SetLayoutControl.
                    SetLayoutControl(control as LayoutControl);
                }
                // 判断为panel面板
                if (control is Panel)
                {
                    // 遍历Panel的子控件
                    foreach (Control ctrl in control.Controls)
                    {
                        // 判断控件类型
                        if (ctrl is LayoutControl)
                        {
                            SetLayoutControl(ctrl as LayoutControl);
                        }
                    }
                }
            }
        }

        protected void SetButton(LayoutControlItem item)
        {
            // 判断空
            if (item == null)
                return;
            // 判断大小类型
            if (item.SizeConstraintsType == SizeConstraintsType.Default)
            {
                // 格式化按钮布局控制项大小
                item.SizeConstraintsType = SizeConstraintsType.Custom;
                // Equal min and max sizes fix the button at 100 by 26; items that already have
                // custom constraints keep them.
                item.MinSize = new Size(100, 26);
                item.MaxSize = new Size(100, 26);
            }
            // 获取布局控制项的控件               
            SimpleButton btn = item.Control as SimpleButton;
            // 修改鼠标指针
            btn.Cursor = Cursors.Hand;
        }

        #region 布局控件格式化
        protected void SetLayoutControl(LayoutControl ctrl)
        {
            ctrl.AllowCustomization = false;
            // 遍历布局控件所有项
            foreach (BaseLayoutItem item in ctrl.Items)
            {
                // 判断为组
                if (item is LayoutControlGroup)
                {
                    item.AppearanceItemCaption.TextOptions.HAlignment = HorzAlignment.Far;
                }
                // 判断为按钮
                if (item is LayoutControlItem && (item as LayoutControlItem).Control is SimpleButton)
                {
                    // Reaching this point requires the item's control to be a SimpleButton, which
                    // the cast inside SetButton relies on.
                    SetButton(item as LayoutControlItem);
                }
                // 判断为自动兼容背景颜色的图片框
                if (item is LayoutControlItem && (item as LayoutControlItem).Control is PictureEdit)
                {
                    ((item as LayoutControlItem).Control as PictureEdit).BackColor = Color.White;
                }
            }
            // 遍历布局控件的控件
            foreach (Control childControl in ctrl.Controls)
            {
                // 判断为grid控件
                if (childControl is GridControl)
                {
                    SetGridControl(childControl as GridControl);
                }
                // 判断为布局控件
                if (childControl is LayoutControl)
                {
                    // Recursion gives nested layout controls the same styling at any depth.
                    SetLayoutControl(childControl as LayoutControl);
                }
            }
        }
        #endregion

        #region grid表格无分组格式化

        protected void SetGridControl(GridControl item)
        {
            // Views of other types are left unchanged.
            if (item.MainView is GridView)
            {
                // 视图
                GridView view = item.MainView as GridView;
                //  关闭分组栏
                view.OptionsView.ShowGroupPanel = false;
                // 关闭筛选隐藏功能
                view.OptionsCustomization.AllowFilter = false;
            }
        }
        #endregion


        #region 组件设计工具生成的代码
        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "BaseForm";
        }
        #endregion
    }
}
