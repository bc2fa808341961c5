using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using DialogExample;
using PrinterMessageForm;
using Xunit;

namespace PrinterMonitor.Tests
{
    public class DialogTests
    {
        [Fact]
        public void BaseForm2_AppliesAPositiveKey_AndKeepsTheDesignersValueOtherwise()
        {
            Assert.Equal(120, BaseForm2.ParseInt("ButtonWidth"));
            Assert.Equal(0, BaseForm2.ParseInt("ButtonHeight"));
            Assert.Equal(0, BaseForm2.ParseInt("InputWidth"));
            Assert.Equal(0, BaseForm2.ParseInt("InputHeight"));
            Assert.Equal(0, BaseForm2.ParseInt("NoSuchKey"));
            Assert.Equal(11.5f, BaseForm2.ParseFloat("ButtonFontSize"));
            Assert.Equal(0f, BaseForm2.ParseFloat("LabelFontSize"));

            Assert.True(BaseForm2.SetSize(new Size(80, 20), 120, 0, out Size size));
            Assert.Equal(new Size(120, 20), size);
            Assert.False(BaseForm2.SetSize(new Size(80, 20), 0, 0, out _));
            var designFont = new Font(FontFamily.GenericSansSerif, 9f);
            Assert.True(BaseForm2.SetFont(designFont, "", 11.5f, out Font font));
            Assert.Equal(designFont.Name, font.Name);
            Assert.Equal(11.5f, font.Size);
            Assert.False(BaseForm2.SetFont(designFont, "", 0f, out _));
        }

        [Fact]
        public void ExampleDialog_IsStyledFromItsAppSettings()
        {
            string folder = Path.Combine(Repository.Root, "examples", "DialogExample", "bin", "Debug");
            var domain = AppDomain.CreateDomain("dialog", null, new AppDomainSetup
            {
                ApplicationBase = folder + Path.DirectorySeparatorChar,
                ConfigurationFile = Path.Combine(folder, "DialogExample.exe.config")
            });
            var probe = (DialogProbe)domain.CreateInstanceFromAndUnwrap(typeof(DialogProbe).Assembly.Location, typeof(DialogProbe).FullName);

            Assert.Equal("120x32 Hand align:Far header:30 tab:90 indicator:False", probe.Describe());
            AppDomain.Unload(domain);
        }

        [Fact]
        public void UninstallBaseForm_FixesDefaultButtonItems_LeavesCustomOnes_AndReachesNestedLayouts()
        {
            using (var dialog = new UninstallDialogUnderTest())
            {
                Assert.Equal(SizeConstraintsType.Custom, dialog.DefaultItem.SizeConstraintsType);
                Assert.Equal(new Size(100, 26), dialog.DefaultItem.MinSize);
                Assert.Equal(new Size(100, 26), dialog.DefaultItem.MaxSize);
                Assert.Equal(Cursors.Hand, dialog.DefaultItem.Control.Cursor);
                Assert.Equal(new Size(50, 20), dialog.CustomItem.MinSize);
                Assert.Equal(new Size(100, 26), dialog.NestedItem.MaxSize);
                Assert.False(dialog.Nested.AllowCustomization);
                Assert.Equal(HorzAlignment.Far, dialog.Group.AppearanceItemCaption.TextOptions.HAlignment);
            }
        }

        /// <summary>
        /// 在示例程序目录的 AppDomain 里创建 BaseForm2 的示例对话框，描述它的样式
        /// （按钮图片取自 Application.StartupPath，即测试运行器的目录，这里不查）
        /// </summary>
        public class DialogProbe : MarshalByRefObject
        {
            public string Describe()
            {
                using (var dialog = new StyledDialog())
                {
                    var controls = dialog.Content.Controls.Cast<Control>().ToList();
                    var ok = controls.OfType<SimpleButton>().Single(b => b.Name == "btnOk");
                    var grid = (GridView)controls.OfType<GridControl>().Single().MainView;
                    var tabs = dialog.Content.Items.OfType<TabbedControlGroup>().Single();
                    return $"{ok.Width}x{ok.Height} {(ok.Cursor == Cursors.Hand ? "Hand" : "Default")} " +
                           $"align:{controls.OfType<TextEdit>().Single().Properties.Appearance.TextOptions.HAlignment} " +
                           $"header:{grid.ColumnPanelRowHeight} tab:{tabs.TabPageWidth} indicator:{grid.OptionsView.ShowIndicator}";
                }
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
                CustomItem.SizeConstraintsType = SizeConstraintsType.Custom;
                CustomItem.MinSize = new Size(50, 20);
                layout.Items.Add(Group);
                NestedItem = Nested.AddItem("", new SimpleButton());
                layout.Controls.Add(Nested);
                Controls.Add(layout);
                SetPopupForm();
            }
        }
    }
}
