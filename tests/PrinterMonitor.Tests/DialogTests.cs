/*
 * Checks that two dialog base classes restyle their DevExpress controls when SetPopupForm runs.
 * BaseForm2 reads sizes and font sizes from app settings and applies only positive ones, keeping
 * the designer's values otherwise. UninstallForm.BaseForm fixes the size and cursor of layout
 * items that hold buttons, leaves items already set to custom constraints alone, reaches layouts
 * nested inside other layouts, and aligns group captions. Each test subclass adds all its controls
 * before calling SetPopupForm, because that call restyles the controls already present.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using PrinterMessageForm;
using Xunit;

namespace PrinterMonitor.Tests
{
    public class DialogTests
    {
        [Fact]
        public void BaseForm2_AppliesAPositiveKey_AndKeepsTheDesignersValueOtherwise()
        {
            // ButtonWidth comes from settings as 120. The other keys give 0, the same as an absent
            // key like NoSuchKey, and 0 means "keep the design value" to SetSize and SetFont.
            Assert.Equal(120, BaseForm2.ParseInt("ButtonWidth"));
            Assert.Equal(0, BaseForm2.ParseInt("ButtonHeight"));
            Assert.Equal(0, BaseForm2.ParseInt("InputWidth"));
            Assert.Equal(0, BaseForm2.ParseInt("InputHeight"));
            Assert.Equal(0, BaseForm2.ParseInt("NoSuchKey"));
            Assert.Equal(11.5f, BaseForm2.ParseFloat("ButtonFontSize"));
            Assert.Equal(0f, BaseForm2.ParseFloat("LabelFontSize"));

            // With design size 80x20, width 120 and height 0, the result is 120x20 and true. When
            // both settings are 0 it returns false and nothing is changed.
            Assert.True(BaseForm2.SetSize(new Size(80, 20), 120, 0, out Size size));
            Assert.Equal(new Size(120, 20), size);
            Assert.False(BaseForm2.SetSize(new Size(80, 20), 0, 0, out _));
            var designFont = new Font(FontFamily.GenericSansSerif, 9f);
            // An empty font name keeps the design font's family and applies only the size, 11.5.
            Assert.True(BaseForm2.SetFont(designFont, "", 11.5f, out Font font));
            Assert.Equal(designFont.Name, font.Name);
            Assert.Equal(11.5f, font.Size);
            Assert.False(BaseForm2.SetFont(designFont, "", 0f, out _));
        }

        [Fact]
        public void BaseForm2Dialog_IsStyledFromAppSettings()
        {
            // The form loads its icon from BaseDirectory + "img", so the icon is placed there
            // first.
            Icons.Place();
            using (var dialog = new BaseForm2DialogUnderTest())
            {
                // The width changes from 75 to 120 through ButtonWidth. The height stays 23
                // because ButtonHeight gives 0.
                Assert.Equal(new Size(120, 23), dialog.Button.Size);
                Assert.Equal(11.5f, dialog.Button.Font.Size);
                // InputWidth gives 0, so the edit keeps its 100 width, and the text alignment
                // stays default.
                Assert.Equal(100, dialog.Edit.Width);
                Assert.Equal(HorzAlignment.Default, dialog.Edit.Properties.Appearance.TextOptions.HAlignment);
            }
        }

        [Fact]
        public void UninstallBaseForm_FixesDefaultButtonItems_LeavesCustomOnes_AndReachesNestedLayouts()
        {
            using (var dialog = new UninstallDialogUnderTest())
            {
                // A button item with default constraints is fixed at 100x26 and gets a hand
                // cursor.
                Assert.Equal(SizeConstraintsType.Custom, dialog.DefaultItem.SizeConstraintsType);
                Assert.Equal(new Size(100, 26), dialog.DefaultItem.MinSize);
                Assert.Equal(new Size(100, 26), dialog.DefaultItem.MaxSize);
                Assert.Equal(Cursors.Hand, dialog.DefaultItem.Control.Cursor);
                // An item already set to Custom keeps its own 50x20 minimum.
                Assert.Equal(new Size(50, 20), dialog.CustomItem.MinSize);
                // This item sits in a layout that is a child control of the outer layout. It still
                // gets 100x26, so the restyling walks nested layouts.
                Assert.Equal(new Size(100, 26), dialog.NestedItem.MaxSize);
                Assert.False(dialog.Nested.AllowCustomization);
                Assert.Equal(HorzAlignment.Far, dialog.Group.AppearanceItemCaption.TextOptions.HAlignment);
            }
        }

        private class BaseForm2DialogUnderTest : BaseForm2
        {
            public readonly SimpleButton Button = new SimpleButton { Size = new Size(75, 23) };
            public readonly TextEdit Edit = new TextEdit { Size = new Size(100, 21) };

            public BaseForm2DialogUnderTest()
            {
                var layout = new LayoutControl();
                layout.AddItem("", Button);
                layout.AddItem("名称", Edit);
                Controls.Add(layout);
                SetPopupForm();
            }
        }

        private class UninstallDialogUnderTest : UninstallForm.BaseForm
        {
            public readonly LayoutControlItem DefaultItem;
            public readonly LayoutControlItem CustomItem;
            public readonly LayoutControlItem NestedItem;
            public readonly LayoutControl Nested = new LayoutControl();
            public readonly LayoutControlGroup Group = new LayoutControlGroup { Text = "组" };

            public UninstallDialogUnderTest()
            {
                var layout = new LayoutControl();
                DefaultItem = layout.AddItem("", new SimpleButton());
                CustomItem = layout.AddItem("", new SimpleButton());
                // The item is marked Custom before SetPopupForm runs, so the base class sees it as
                // custom and skips it.
                CustomItem.SizeConstraintsType = SizeConstraintsType.Custom;
                CustomItem.MinSize = new Size(50, 20);
                layout.Items.Add(Group);
                NestedItem = Nested.AddItem("", new SimpleButton());
                // The nested layout is added only as a control of the outer layout, so it can be
                // reached only through the control tree.
                layout.Controls.Add(Nested);
                Controls.Add(layout);
                SetPopupForm();
            }
        }
    }
}
