// 替身：DevExpress.XtraLayout（DevExpress WinForms 不可得），建在 System.Windows.Forms 上，只含本项目用到的类型与成员；
// LayoutControl 把各项的控件自上而下排开，标题画在控件左侧，组与选项卡组缩进显示。
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraLayout
{
    public enum SizeConstraintsType { Default, Custom }

    public abstract class BaseLayoutItem
    {
        public string Text { get; set; } = "";
        public AppearanceObject AppearanceItemCaption { get; } = new AppearanceObject();
    }

    public class LayoutControlItem : BaseLayoutItem
    {
        public Control Control { get; set; }
        public SizeConstraintsType SizeConstraintsType { get; set; }
        public Size MinSize { get; set; }
        public Size MaxSize { get; set; }
        public Size TextSize { get; set; } = new Size(80, 20);
        public Locations TextLocation { get; set; }
        public ContentAlignment ControlAlignment { get; set; } = ContentAlignment.MiddleLeft;
    }

    public class TabPageAppearance
    {
        public AppearanceObject Header { get; } = new AppearanceObject();
        public AppearanceObject HeaderHotTracked { get; } = new AppearanceObject();
    }

    public class LayoutControlGroup : BaseLayoutItem
    {
        public List<BaseLayoutItem> Items { get; } = new List<BaseLayoutItem>();
        public bool TextVisible { get; set; } = true;
        public TabPageAppearance AppearanceTabPage { get; } = new TabPageAppearance();
    }

    public class TabbedControlGroup : BaseLayoutItem
    {
        public int TabPageWidth { get; set; }
        public DefaultBoolean HeaderAutoFill { get; set; } = DefaultBoolean.Default;
        public List<LayoutControlGroup> TabPages { get; } = new List<LayoutControlGroup>();
    }

    public class LayoutControl : Control
    {
        private const int Gap = 6;
        private readonly List<Tuple<string, Font, Rectangle>> captions = new List<Tuple<string, Font, Rectangle>>();

        /// <summary>
        /// Stored only and read nowhere here, whereas in DevExpress it controls whether users can
        /// open layout customization at runtime.
        /// </summary>
        public bool AllowCustomization { get; set; } = true;
        public List<BaseLayoutItem> Items { get; } = new List<BaseLayoutItem>();

        /// <summary>
        /// 加一项：控件放进本布局，项放进 group（为空时放在顶层）
        /// </summary>
        public LayoutControlItem AddItem(string text, Control control, LayoutControlGroup group = null)
        {
            var item = new LayoutControlItem { Text = text, Control = control };
            Controls.Add(control);
            (group?.Items ?? Items).Add(item);
            return item;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            PerformLayout();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            captions.Clear();
            int y = Gap;
            foreach (BaseLayoutItem item in Items)
            {
                y = Place(item, Gap, y);
            }
            Invalidate();
        }

        private int Place(BaseLayoutItem item, int x, int y)
        {
            if (item is LayoutControlItem layoutItem && layoutItem.Control != null)
            {
                Control control = layoutItem.Control;
                int textWidth = string.IsNullOrEmpty(item.Text) ? 0 : layoutItem.TextSize.Width;
                Size size = control.Size;
                // MinSize and MaxSize apply whatever SizeConstraintsType holds, while DevExpress
                // honours them only when it is Custom; TextLocation and ControlAlignment are
                // ignored, so the caption always sits on the left.
                if (layoutItem.MaxSize.Width > 0) size.Width = Math.Min(size.Width, layoutItem.MaxSize.Width);
                if (layoutItem.MaxSize.Height > 0) size.Height = Math.Min(size.Height, layoutItem.MaxSize.Height);
                size = new Size(Math.Max(size.Width, layoutItem.MinSize.Width), Math.Max(size.Height, layoutItem.MinSize.Height));
                control.Bounds = new Rectangle(new Point(x + textWidth, y), size);
                captions.Add(Tuple.Create(item.Text, item.AppearanceItemCaption.Font, new Rectangle(x, y, textWidth, size.Height)));
                return y + size.Height + Gap;
            }
            if (item is LayoutControlGroup group)
            {
                if (group.TextVisible)
                {
                    captions.Add(Tuple.Create(group.Text, group.AppearanceTabPage.Header.Font, new Rectangle(x, y, Width - x, 20)));
                    y += 20;
                }
                foreach (BaseLayoutItem child in group.Items)
                {
                    y = Place(child, x + 12, y);
                }
                return y;
            }
            if (item is TabbedControlGroup tabbed)
            {
                // All tab pages are stacked one below another, while DevExpress shows a tab strip
                // with only the selected page's contents.
                foreach (LayoutControlGroup page in tabbed.TabPages)
                {
                    y = Place(page, x, y);
                }
            }
            return y;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (var caption in captions)
            {
                TextRenderer.DrawText(e.Graphics, caption.Item1, caption.Item2, caption.Item3, ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            }
        }
    }
}
