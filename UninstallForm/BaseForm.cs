using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraLayout;

namespace UninstallForm
{
    public class BaseForm : XtraForm
    {
        protected void SetPopupForm()
        {
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            // Only direct children of the form are scanned; deeper layout controls are reached
            // through SetLayoutControl's own recursion.
            foreach (var ctrl in this.Controls)
            {
                if (ctrl is DevExpress.XtraLayout.LayoutControl)
                {
                    SetLayoutControl(ctrl as DevExpress.XtraLayout.LayoutControl);
                }
            }
        }

        protected void SetButton(LayoutControlItem item)
        {
            if (item == null)
                return;

            // Items with non-default constraints keep them. Default items are pinned to exactly
            // 100 by 26, because the min and max sizes are equal.
            if (item.SizeConstraintsType == SizeConstraintsType.Default)
            {
                item.SizeConstraintsType = SizeConstraintsType.Custom;
                item.MinSize = new Size(100, 26);
                item.MaxSize = new Size(100, 26);
            }

            var control = item.Control as SimpleButton;

            control.Cursor = Cursors.Hand;
        }

        protected void SetLayoutControl(LayoutControl ctrl)
        {
            ctrl.AllowCustomization = false;

            foreach (var item in ctrl.Items)
            {
                if (item is LayoutControlGroup)
                {
                    (item as LayoutControlGroup).AppearanceItemCaption.TextOptions.HAlignment = HorzAlignment.Far;
                }
                // Items are checked by their hosted control type, so only button and picture
                // editor items are restyled.
                if (item is LayoutControlItem && (item as LayoutControlItem).Control is SimpleButton)
                {
                    SetButton(item as LayoutControlItem);
                }
                if (item is LayoutControlItem && (item as LayoutControlItem).Control is PictureEdit)
                {
                    ((item as LayoutControlItem).Control as PictureEdit).BackColor = Color.LightGray;
                }
            }

            // Layout controls hosted inside this one get the same treatment, to any depth.
            foreach (var item in ctrl.Controls)
            {
                if (item is LayoutControl)
                {
                    this.SetLayoutControl(item as LayoutControl);
                }
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "BaseForm";


        }

        #endregion
        private System.ComponentModel.IContainer components = null;


    }
}
