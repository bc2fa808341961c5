namespace PrinterMessageForm {
    using DecrptForm;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraLayout;
    using DevExpress.XtraTab;
    using PrinterMessageForm.installForm;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;


    /// <summary>
    /// 窗口基类
    /// </summary>
    public class BaseForm2 : XtraForm {
        /// <summary>
        /// When true, CloseAllForms returns at once: it shows no prompt and closes no other window,
        /// so whether a close goes ahead then rests only on isConfirmClose. Being static, it
        /// applies to every dialog in the process.
        /// </summary>
        public static bool isLast = false;
        /// <summary>
        /// Re-entry guard shared by all dialogs. It is true only while CloseAllForms is prompting
        /// or closing the other windows. Their own OnFormClosing calls back into CloseAllForms
        /// during that time and must return at once instead of prompting again.
        /// </summary>
        private static bool isClosing = false;
        /// <summary>
        /// Set once the user answers Yes and never reset here, so from then on OnFormClosing lets
        /// every dialog close without cancelling. Until then, any close that needs confirmation is
        /// cancelled unless the prompt is accepted.
        /// </summary>
        private static bool isConfirmClose = false;

        /// <summary>
        /// 构造函数
        /// </summary>
        public BaseForm2()
            : base() {
            // Each dialog is a fixed-size window: maximizing is disabled and the dialog opens
            // centred on the screen.
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// 窗口关闭事件处理器
        /// </summary>
        /// <param name="e">事件参数</param>
        protected override void OnFormClosing(FormClosingEventArgs e) {
            // Raises the FormClosing event first, so handlers attached to this dialog run before
            // the confirmation prompt is shown.
            base.OnFormClosing(e);
            // Example: the user clicks the close box on a step. CloseAllForms asks the question;
            // on Yes it sets isConfirmClose and closes every other open window, so this close
            // proceeds. On No it returns with isConfirmClose still false, and the close is
            // cancelled below. When the other windows then close, their own OnFormClosing reaches
            // CloseAllForms while isClosing is true and returns immediately; they are not
            // cancelled because isConfirmClose is already true.
            if (NeedConfirmation()) {
                CloseAllForms();
                if (!isConfirmClose) {
                    // Only ever sets Cancel, never clears it, so a close already cancelled by a
                    // FormClosing handler stays cancelled even after a Yes.
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Being protected, a subclass may call this directly as well as through OnFormClosing. It
        /// closes every open window except this one, so this dialog itself is left open unless the
        /// close that triggered the call goes on.
        /// </summary>
        protected void CloseAllForms() {
            if (isLast) {
                return;
            }
            // Stops the nested calls made while the loop below closes the other dialogs; without
            // it each of them would show the prompt again.
            if (isClosing) {
                return;
            }
            isClosing = true;
            // NeedConfirmation is checked here too because the method can be called directly. A
            // subclass returning false skips the prompt and closes the other windows straight
            // away.
            if (NeedConfirmation()) {
                // Any answer other than Yes clears the guard and leaves isConfirmClose unchanged,
                // so OnFormClosing cancels the pending close.
                if (DevExpress.XtraEditors.XtraMessageBox.Show(this, "安装程序未完成安装，如果您现在退出，您的程序将不能安装。\n您可以以后再运行安装程序完成安装。\n退出安装程序吗？", "退出安装程序", MessageBoxButtons.YesNo) != DialogResult.Yes) {
                    isClosing = false;
                    return;
                }
            }
            // Set before the other windows are closed, because their closing handlers read it to
            // decide not to cancel.
            isConfirmClose = true;
            //关闭其他窗口
            List<Form> lstClosing = new List<Form>();
            // Application.OpenForms shrinks as forms close, so the windows are copied to a list
            // first instead of being closed while the collection is being enumerated.
            foreach (Form f in Application.OpenForms) {
                if (f != this) lstClosing.Add(f);
            }
            foreach (Form f in lstClosing) {
                f.Close();
            }

            // Cleared so a later call can run again; isConfirmClose stays true.
            isClosing = false;
        }

        /// <summary>
        /// 判断当前窗口是否需要确认才能关闭
        /// </summary>
        /// <returns>当前窗口是否需要确认才能关闭</returns>
        protected virtual bool NeedConfirmation() {
            // Every dialog confirms by default. An override that returns false makes OnFormClosing
            // skip both the prompt and the closing of other windows, so the dialog simply closes.
            return true;
        }

        #region Set
        /// <summary>
        /// 对弹出框进行设置
        /// </summary>
        protected void SetPopupForm() {
            //设置窗口图标
            // The icon comes from img\logo.ico, appended directly to
            // AppDomain.CurrentDomain.BaseDirectory. The button images come from a separate folder
            // under Application.StartupPath.
            Icon = new Icon(System.AppDomain.CurrentDomain.BaseDirectory + "img\\logo.ico");

            //设置所有组件
            foreach (Control c in this.Controls) {
                // Only direct children of the form are visited. Controls nested in panels are
                // reached only when they sit inside a LayoutControl, whose items SetLayoutControl
                // walks. The first matching type wins, so any editor derived from TextEdit gets
                // text-input styling.
                if (c is LayoutControl) {
                    SetLayoutControl(c as LayoutControl);
                } else if (c is TextEdit) {
                    SetTextEdit(c as TextEdit);
                } else if (c is LabelControl) {
                    SetLabelControl(c as LabelControl);
                } else if (c is SimpleButton) {
                    SetButton(c as SimpleButton);
                } else if (c is GridControl) {
                    SetGridControl(c as GridControl);
                } else if (c is XtraStepControl) {
                    SetXtraStepControl(c as XtraStepControl);
                }
            }
        }
        /// <summary>
        /// 设置文本组件样式
        /// </summary>
        /// <param name="label">文本组件</param>
        protected void SetLabelControl(LabelControl label) {
            Font font;
            // SetFont returns false when neither LabelFontName nor LabelFontSize is configured,
            // and the designer's font is then kept. The same guard protects every font and size
            // assignment in this class.
            if (SetFont(label.Font, LabelFontName, LabelFontSize, out font)) {
                label.Font = font;
            }
            Size size;
            // Example: LabelWidth = 120 with LabelHeight unset gives a label 120 wide that keeps
            // its designed height.
            if (SetSize(label.Size, LabelWidth, LabelHeight, out size)) {
                label.Size = size;
            }
        }
        /// <summary>
        /// 设置按钮样式
        /// </summary>
        /// <param name="btn">按钮</param>
        protected void SetButton(SimpleButton btn) {
            // The cursor is assigned unconditionally; with no ButtonCursor setting it is
            // Cursors.Default.
            btn.Cursor = ButtonCursor;
            Font font;
            if (SetFont(btn.Font, ButtonFontName, ButtonFontSize, out font)) {
                btn.Font = font;
            }
            Size size;
            if (SetSize(btn.Size, ButtonWidth, ButtonHeight, out size)) {
                btn.Size = size;
            }
            // The image is looked up by the button's Name, so Images\Button\btnNext.png styles
            // only a button named btnNext. Buttons without a matching file keep their current
            // image and image alignment.
            Image img = GetButtonImage(btn.Name);
            if (img != null) {
                btn.ImageOptions.Image = img;
                btn.ImageOptions.ImageToTextAlignment = ButtonImageAlign;
            }
        }
        /// <summary>
        /// 设置文本框样式
        /// </summary>
        /// <param name="edit">文本框</param>
        protected void SetTextEdit(TextEdit edit) {
            Font font;
            if (SetFont(edit.Font, InputFontName, InputFontSize, out font)) {
                edit.Font = font;
            }
            Size size;
            if (SetSize(edit.Size, InputWidth, InputHeight, out size)) {
                edit.Size = size;
            }
            // The alignment is always assigned; when InputFontAlign is missing or unparseable it
            // is HorzAlignment.Default.
            edit.Properties.Appearance.TextOptions.HAlignment = InputFontAlign;
        }
        /// <summary>
        /// 设置弹出框的步骤控件样式
        /// </summary>
        /// <param name="xtraStep">步骤控件</param>
        protected void SetXtraStepControl(XtraStepControl xtraStep) {
        }
        /// <summary>
        /// 设置弹出框的表格样式
        /// </summary>
        /// <param name="grid">表格</param>
        protected void SetGridControl(GridControl grid) {
            // Only grids whose main view is a GridView are styled; other view types are left
            // untouched.
            if (grid.MainView is GridView) {
                GridView view = grid.MainView as GridView;
                // Hides the group panel, row indicator and column filters and turns off editing,
                // so every styled grid becomes a read-only list whatever the settings say.
                view.OptionsView.ShowGroupPanel = false;
                view.OptionsView.ShowIndicator = false;
                view.OptionsCustomization.AllowFilter = false;
                view.OptionsBehavior.Editable = false;
                // GridHeaderHeight is 0 when the setting is absent or not a positive integer, and
                // IsNull reads 0 as not configured.
                if (!IsNull(GridHeaderHeight)) {
                    view.ColumnPanelRowHeight = GridHeaderHeight;
                }
                Font font;
                if (SetFont(view.Appearance.Row.Font, GridRowFontName, GridRowFontSize, out font)) {
                    view.Appearance.Row.Font = font;
                }
                Font hFont;
                if (SetFont(view.Appearance.HeaderPanel.Font, GridHeaderFontName, GridHeaderFontSize, out hFont)) {
                    view.Appearance.HeaderPanel.Font = hFont;
                }
                view.Appearance.HeaderPanel.TextOptions.HAlignment = GridHeaderAlign;
            }
        }
        /// <summary>
        /// 设置布局管理器样式
        /// </summary>
        /// <param name="layout">布局管理器</param>
        protected void SetLayoutControl(LayoutControl layout) {
            // Each item is routed by type, with tabbed groups tested first. Plain groups go
            // through SetLayoutControlGroup, and an item holding a control is styled both as a
            // layout item and through that control's own styler.
            foreach (BaseLayoutItem item in layout.Items) {
                if (item is TabbedControlGroup) {
                    SetTabbedControlGroup(item as TabbedControlGroup);
                } else if (item is LayoutControlGroup) {
                    SetLayoutControlGroup(item as LayoutControlGroup);
                } else if (item is LayoutControlItem) {
                    LayoutControlItem layoutItem = item as LayoutControlItem;
                    // Only items still on Default constraints get the label size, caption font and
                    // alignment. They are then switched to Custom, so a second styling pass skips
                    // this block for them, while the button sizing below still runs every time.
                    if (layoutItem.SizeConstraintsType == SizeConstraintsType.Default) {
                        layoutItem.SizeConstraintsType = SizeConstraintsType.Custom;
                        Size size;
                        if (SetSize(layoutItem.TextSize, LabelWidth, LabelHeight, out size)) {
                            layoutItem.TextSize = size;
                        }
                        Font font;
                        if (SetFont(layoutItem.AppearanceItemCaption.Font, LabelFontName, LabelFontSize, out font)) {
                            layoutItem.AppearanceItemCaption.Font = font;
                        }
                        // Here LabelHAlign is applied only to captions placed on the left;
                        // SetLayoutControlGroup applies it when TextLocation is Default instead.
                        if (layoutItem.TextLocation == DevExpress.Utils.Locations.Left) {
                            layoutItem.AppearanceItemCaption.TextOptions.HAlignment = LabelHAlign;
                        }
                    }
                    // Button items get MinSize and MaxSize from the same ButtonWidth and
                    // ButtonHeight, whether or not their constraints were Default. Example: 100
                    // and 30 pin the item to 100 x 30. With only ButtonWidth = 100, each size
                    // keeps its own height and only the width is fixed.
                    if (layoutItem.Control is SimpleButton) {
                        Size newSize;
                        if (SetSize(layoutItem.MinSize, ButtonWidth, ButtonHeight, out newSize)) {
                            layoutItem.MinSize = newSize;
                        }
                        Size maxSize;
                        if (SetSize(layoutItem.MaxSize, ButtonWidth, ButtonHeight, out maxSize)) {
                            layoutItem.MaxSize = maxSize;
                        }
                        // ButtonAlign places the button inside its layout cell and falls back to
                        // MiddleCenter.
                        layoutItem.ControlAlignment = ButtonAlign;
                        SetButton(layoutItem.Control as SimpleButton);
                    } else if (layoutItem.Control is TextEdit) {
                        SetTextEdit(layoutItem.Control as TextEdit);
                    } else if (layoutItem.Control is LabelControl) {
                        SetLabelControl(layoutItem.Control as LabelControl);
                    } else if (layoutItem.Control is GridControl) {
                        SetGridControl(layoutItem.Control as GridControl);
                    } else if (layoutItem.Control is XtraStepControl) {
                        SetXtraStepControl(layoutItem.Control as XtraStepControl);
                    }
                }
            }
        }
        /// <summary>
        /// 设置选项卡分组
        /// </summary>
        /// <param name="group">选项卡分组</param>
        protected void SetTabbedControlGroup(TabbedControlGroup group) {
            // TabPageWidth is replaced only when TabHeaderWidth is a positive configured value.
            if (!IsNull(TabHeaderWidth)) {
                group.TabPageWidth = TabHeaderWidth;
            }
            // HeaderAutoFill is overridden only while it is still Default, so a value chosen in
            // the designer wins over TabHeaderFill.
            if (group.HeaderAutoFill == DevExpress.Utils.DefaultBoolean.Default) {
                group.HeaderAutoFill = TabHeaderFill ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
            }
            // Every tab page is styled as an ordinary group, so its caption, items and nested
            // groups get the same treatment.
            foreach (LayoutControlGroup lcg in group.TabPages) {
                SetLayoutControlGroup(lcg);
            }
        }
        /// <summary>
        /// 设置版面组
        /// </summary>
        /// <param name="group">版面组</param>
        protected void SetLayoutControlGroup(LayoutControlGroup group) {
            // Header fonts and alignment are set only for groups that show their caption.
            if (group.TextVisible) {
                Font headerFont;
                if (SetFont(group.AppearanceTabPage.Header.Font, TabHeaderFontName, TabHeaderFontSize, out headerFont)) {
                    group.AppearanceTabPage.Header.Font = headerFont;
                }
                group.AppearanceTabPage.Header.TextOptions.HAlignment = TabHeaderAlign;
                //选中选项卡hover时的样式设置
                Font headerHotTrackedFont;
                // The hot-tracked header gets the same font and alignment as the normal header, so
                // the tab text keeps its look while the mouse hovers over it.
                if (SetFont(group.AppearanceTabPage.HeaderHotTracked.Font, TabHeaderFontName, TabHeaderFontSize, out headerHotTrackedFont)) {
                    group.AppearanceTabPage.HeaderHotTracked.Font = headerHotTrackedFont;
                }
                group.AppearanceTabPage.HeaderHotTracked.TextOptions.HAlignment = TabHeaderAlign;
            }
            // Nested LayoutControlGroups are handled by recursion, one level per nesting depth.
            foreach (BaseLayoutItem item in group.Items) {
                if (item is LayoutControlGroup) {
                    SetLayoutControlGroup(item as LayoutControlGroup);
                } else if (item is LayoutControlItem) {
                    LayoutControlItem layoutItem = item as LayoutControlItem;
                    if (layoutItem.SizeConstraintsType == SizeConstraintsType.Default) {
                        layoutItem.SizeConstraintsType = SizeConstraintsType.Custom;
                        Size size;
                        if (SetSize(layoutItem.TextSize, LabelWidth, LabelHeight, out size)) {
                            layoutItem.TextSize = size;
                        }
                        Font font;
                        if (SetFont(layoutItem.AppearanceItemCaption.Font, LabelFontName, LabelFontSize, out font)) {
                            layoutItem.AppearanceItemCaption.Font = font;
                        }
                        // Only captions whose TextLocation is Default receive LabelHAlign in this
                        // method.
                        if (layoutItem.TextLocation == DevExpress.Utils.Locations.Default) {
                            layoutItem.AppearanceItemCaption.TextOptions.HAlignment = LabelHAlign;
                        }
                    }
                    // Button sizing matches SetLayoutControl. Inside groups, only buttons, text
                    // editors and labels are passed on to a styler.
                    if (layoutItem.Control is SimpleButton) {
                        Size minSize;
                        if (SetSize(layoutItem.MinSize, ButtonWidth, ButtonHeight, out minSize)) {
                            layoutItem.MinSize = minSize;
                        }
                        Size maxSize;
                        if (SetSize(layoutItem.MaxSize, ButtonWidth, ButtonHeight, out maxSize)) {
                            layoutItem.MaxSize = maxSize;
                        }
                        layoutItem.ControlAlignment = ButtonAlign;
                        SetButton(layoutItem.Control as SimpleButton);
                    } else if (layoutItem.Control is TextEdit) {
                        SetTextEdit(layoutItem.Control as TextEdit);
                    } else if (layoutItem.Control is LabelControl) {
                        SetLabelControl(layoutItem.Control as LabelControl);
                    }
                }
            }
        }

        /// <summary>
        /// 获取配置信息
        /// </summary>
        /// <param name="key">配置项</param>
        /// <param name="defaultValue">当配置项不存在时的默认值</param>
        /// <returns>配置值</returns>
        private static string GetConfigValue(string key, string defaultValue = "") {
            // A null or empty key returns the default without touching the configuration.
            if (string.IsNullOrEmpty(key)) return defaultValue;

            // The key must match an appSettings entry exactly, since Contains uses the default
            // string comparison. A present key with an empty value is returned as empty, and the
            // Parse helpers then treat it like a missing one.
            if (System.Configuration.ConfigurationManager.AppSettings.AllKeys.Contains(key)) {
                return System.Configuration.ConfigurationManager.AppSettings.Get(key);
            }
            return defaultValue;
        }

        /// <summary>
        /// Static, so the folder is read once per process and every dialog shares the same Image
        /// objects; null means not yet loaded.
        /// </summary>
        protected static Dictionary<string, Image> _dicButtonImages = null;
        /// <summary>
        /// 获取按钮图片
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>图片</returns>
        protected Image GetButtonImage(string key) {
            // Loading happens on the first lookup. If the folder does not exist, the dictionary
            // stays empty but non-null, so it is not scanned again later.
            if (_dicButtonImages == null) {
                _dicButtonImages = new Dictionary<string, Image>();
                String path = Path.Combine(Application.StartupPath, "Images", "Button");
                if (Directory.Exists(path)) {
                    string[] files = Directory.GetFiles(path, "*.png");
                    foreach (String file in files) {
                        // Keys are the file names without the .png extension, which are unique
                        // within one folder.
                        _dicButtonImages.Add(Path.GetFileNameWithoutExtension(file), Image.FromFile(file));
                    }
                }
            }
            // Lookups are case-sensitive. A missing name returns null, and SetButton then leaves
            // the button's image alone.
            if (_dicButtonImages.ContainsKey(key)) return _dicButtonImages[key];
            return null;
        }

        #endregion

        #region Function
        /// <summary>
        /// 获取浮点数配置信息
        /// </summary>
        /// <param name="key">配置项</param>
        /// <returns>配置值</returns>
        public static float ParseFloat(string key) {
            // Missing, unparseable, zero and negative values all collapse to DefaultFloat, which
            // IsNull reads as not configured. Example: "10.5" gives 10.5, while "-2" and "abc"
            // give 0. float.TryParse uses the current culture, so the decimal separator follows
            // the machine's regional settings.
            float r = DefaultFloat;
            string v = GetConfigValue(key);
            if (string.IsNullOrEmpty(v)) {
                r = DefaultFloat;
            } else {
                if (float.TryParse(v, out r)) {
                    if (r <= 0) {
                        r = DefaultFloat;
                    }
                } else {
                    r = DefaultFloat;
                }
            }
            return r;
        }
        /// <summary>
        /// 获取整数配置信息
        /// </summary>
        /// <param name="key">配置项</param>
        /// <returns>配置值</returns>
        public static int ParseInt(string key) {
            // Same rules as ParseFloat for whole numbers: "120" gives 120, while "0", "-5", "12.5"
            // or "abc" give DefaultInt. A size of zero therefore can never be requested through
            // configuration.
            int r = DefaultInt;
            string v = GetConfigValue(key);
            if (string.IsNullOrEmpty(v)) {
                r = DefaultInt;
            } else {
                if (int.TryParse(v, out r)) {
                    if (r <= 0) {
                        r = DefaultInt;
                    }
                } else {
                    r = DefaultInt;
                }
            }
            return r;
        }
        /// <summary>
        /// 获取字符串配置信息
        /// </summary>
        /// <param name="key">配置项</param>
        /// <returns>配置值</returns>
        public static string ParseString(string key) {
            // Missing or empty settings become DefaultString, so the result is never null and
            // IsNull(string) can be called on it.
            string r = GetConfigValue(key);
            if (string.IsNullOrEmpty(r)) {
                r = DefaultString;
            }
            return r;
        }
        /// <summary>
        /// 判断浮点数是否为空
        /// </summary>
        /// <param name="v">浮点数</param>
        /// <returns>浮点数是否为空</returns>
        public static bool IsNull(float v) {
            // Exact comparison with DefaultFloat. Because ParseFloat maps every unusable value to
            // it, true means the setting was absent or invalid.
            return v.Equals(DefaultFloat);
        }
        /// <summary>
        /// 判断整数是否为空
        /// </summary>
        /// <param name="v">整数</param>
        /// <returns>整数是否为空</returns>
        public static bool IsNull(int v) {
            // True for DefaultInt, the value ParseInt returns for absent or non-positive settings.
            return v == DefaultInt;
        }
        /// <summary>
        /// 判断字符串是否为空
        /// </summary>
        /// <param name="v">字符串</param>
        /// <returns>字符串是否为空</returns>
        public static bool IsNull(string v) {
            // v must be non-null, since Equals is called on it; values from ParseString always
            // meet this.
            return v.Equals(DefaultString);
        }

        /// <summary>
        /// 设置字体
        /// </summary>
        /// <param name="f">原始字体</param>
        /// <param name="name">字体名称</param>
        /// <param name="size">字体大小</param>
        /// <param name="newFont">改变后的字体</param>
        /// <returns>是否改变</returns>
        public static bool SetFont(Font f, string name, float size, out Font newFont) {
            // Four cases. With name and size both set, the result is new Font(name, size). With
            // only the name, the original size is kept; with only the size, the original family is
            // kept. With neither, the method returns false and a null font. Example: an original
            // 9pt font with LabelFontSize = 12 and no LabelFontName gives the same family at 12pt.
            // The new Font is built from name and size alone, so it has regular style whatever the
            // original's style was.
            bool returnValues = false;
            if (!IsNull(name) && !IsNull(size)) {
                newFont = new Font(name, size);
                returnValues = true;
            } else if (!IsNull(name)) {
                newFont = new Font(name, f.Size);
                returnValues = true;
            } else if (!IsNull(size)) {
                newFont = new Font(f.Name, size);
                returnValues = true;
            } else {
                newFont = null;
            }
            return returnValues;
        }
        /// <summary>
        /// 设置大小
        /// </summary>
        /// <param name="s">原始大小</param>
        /// <param name="width">宽</param>
        /// <param name="height">高</param>
        /// <param name="newSize">改变后的大小</param>
        /// <returns>是否改变</returns>
        public static bool SetSize(Size s, int width, int height, out Size newSize) {
            // Same four cases as SetFont, for width and height. Example: an original 75 x 23 with
            // ButtonWidth = 100 and ButtonHeight unset gives 100 x 23. When neither is set, the
            // out value is an empty Size, and the false result tells the caller to ignore it.
            bool returnValues = false;
            if (!IsNull(width) && !IsNull(height)) {
                newSize = new Size(width, height);
                returnValues = true;
            } else if (!IsNull(width)) {
                newSize = new Size(width, s.Height);
                returnValues = true;
            } else if (!IsNull(height)) {
                newSize = new Size(s.Width, height);
                returnValues = true;
            } else {
                newSize = new Size();
            }
            return returnValues;
        }
        #endregion

        #region Base

        /// <summary>
        /// These defaults mean "not configured" once a setting has been read. The -1 and "font"
        /// initial values of the cached fields below mean "not read yet". The two must differ, or a
        /// property would go back to the configuration on every access.
        /// </summary>
        private static float DefaultFloat = 0f;
        private static int DefaultInt = 0;
        private static string DefaultString = "";

        private AutoSizeFormClass autoSizeFormClass = new AutoSizeFormClass();

        /// <summary>
        /// 按钮上鼠标样式
        /// </summary>
        protected Cursor ButtonCursor {
            // Only the exact, case-sensitive value Hand gives the hand cursor; anything else,
            // including a missing setting, gives the default cursor. The result is cached per
            // dialog instance.
            get {
                if (_buttonCursor == null) {
                    string value = GetConfigValue("ButtonCursor", "");
                    if (value.Equals("Hand")) {
                        _buttonCursor = Cursors.Hand;
                    } else {
                        _buttonCursor = Cursors.Default;
                    }
                }
                return _buttonCursor;
            }
        }
        private Cursor _buttonCursor = null;
        /// <summary>
        /// 按钮文字大小
        /// </summary>
        protected float ButtonFontSize {
            get {
                // Every numeric property follows this pattern: -1 marks the field as unread, and
                // the first access stores ParseFloat's result, which is never -1, so later
                // accesses skip the lookup. The cache belongs to the instance, so each new dialog
                // reads the settings once more.
                if (_buttonFontSize == -1) {
                    _buttonFontSize = ParseFloat("ButtonFontSize");
                }
                return _buttonFontSize;
            }
        }
        private float _buttonFontSize = -1;
        /// <summary>
        /// 按钮文字字体
        /// </summary>
        protected string ButtonFontName {
            get {
                // The string properties use "font" as their unread marker in the same way; after
                // the first read the field holds the setting or DefaultString.
                if (_buttonFontName.Equals("font")) {
                    _buttonFontName = ParseString("ButtonFontName");
                }
                return _buttonFontName;
            }
        }
        private string _buttonFontName = "font";
        /// <summary>
        /// 按钮宽度
        /// </summary>
        protected int ButtonWidth {
            get {
                if (_buttonWidth == -1) {
                    // ButtonWidth and ButtonHeight size standalone buttons and also set MinSize
                    // and MaxSize of button layout items.
                    _buttonWidth = ParseInt("ButtonWidth");
                }
                return _buttonWidth;
            }
        }
        private int _buttonWidth = -1;
        /// <summary>
        /// 按钮高度
        /// </summary>
        protected int ButtonHeight {
            get {
                if (_buttonHeight == -1) {
                    _buttonHeight = ParseInt("ButtonHeight");
                }
                return _buttonHeight;
            }
        }
        private int _buttonHeight = -1;
        /// <summary>
        /// 按钮布局
        /// </summary>
        protected ContentAlignment ButtonAlign {
            get {
                // Nullable fields mark the enum and bool properties as unread; once filled they
                // stay, so each parse runs once per dialog. Enum names match case-sensitively, so
                // "middlecenter" falls back to MiddleCenter.
                if (!_buttonAlign.HasValue) {
                    string value = GetConfigValue("ButtonAlign", "MiddleCenter");
                    ContentAlignment align;
                    if (Enum.TryParse<ContentAlignment>(value, out align)) {
                        _buttonAlign = align;
                    } else {
                        _buttonAlign = ContentAlignment.MiddleCenter;
                    }
                }
                return _buttonAlign.Value;
            }
        }
        private ContentAlignment? _buttonAlign = null;
        /// <summary>
        /// 按钮图片与文字布局
        /// </summary>
        protected ImageAlignToText ButtonImageAlign {
            get {
                if (!_buttonImageAlign.HasValue) {
                    // Falls back to LeftCenter both when the key is missing and when its value
                    // cannot be parsed as an ImageAlignToText.
                    string value = GetConfigValue("ButtonImageAlign", "LeftCenter");
                    ImageAlignToText align;
                    if (Enum.TryParse<ImageAlignToText>(value, out align)) {
                        _buttonImageAlign = align;
                    } else {
                        _buttonImageAlign = ImageAlignToText.LeftCenter;
                    }
                }
                return _buttonImageAlign.Value;
            }
        }
        private ImageAlignToText? _buttonImageAlign = null;

        /// <summary>
        /// 文本文字字体
        /// </summary>
        protected string LabelFontName {
            get {
                if (_labelFontName.Equals("font")) {
                    // Label settings style standalone labels and also the captions of layout
                    // items.
                    _labelFontName = ParseString("LabelFontName");
                }
                return _labelFontName;
            }
        }
        private string _labelFontName = "font";
        /// <summary>
        /// 文本文字大小
        /// </summary>
        protected float LabelFontSize {
            get {
                if (_labelFontSize == -1) {
                    _labelFontSize = ParseFloat("LabelFontSize");
                }
                return _labelFontSize;
            }
        }
        private float _labelFontSize = -1;
        /// <summary>
        /// 文本宽度
        /// </summary>
        protected int LabelWidth {
            get {
                // LabelWidth and LabelHeight also set the TextSize of layout item captions, so one
                // pair of settings lines up captions across a layout.
                if (_labelWidth == -1) {
                    _labelWidth = ParseInt("LabelWidth");
                }
                return _labelWidth;
            }
        }
        private int _labelWidth = -1;
        /// <summary>
        /// 文本高度
        /// </summary>
        protected int LabelHeight {
            get {
                if (_labelHeight == -1) {
                    _labelHeight = ParseInt("LabelHeight");
                }
                return _labelHeight;
            }
        }
        private int _labelHeight = -1;
        /// <summary>
        /// 文本布局
        /// </summary>
        protected HorzAlignment LabelHAlign {
            get {
                if (!_labelHAlign.HasValue) {
                    // Used both for layout item captions and for nothing else in this class;
                    // missing or unparseable text gives HorzAlignment.Default.
                    string value = GetConfigValue("LabelHAlign", "Default");
                    HorzAlignment align;
                    if (Enum.TryParse<HorzAlignment>(value, out align)) {
                        _labelHAlign = align;
                    } else {
                        _labelHAlign = HorzAlignment.Default;
                    }
                }
                return _labelHAlign.Value;
            }
        }
        private HorzAlignment? _labelHAlign = null;

        /// <summary>
        /// 输入框文字字体
        /// </summary>
        protected string InputFontName {
            get {
                if (_inputFontName.Equals("font")) {
                    // Input settings apply to every styled TextEdit, whether it sits directly on
                    // the form or inside a layout.
                    _inputFontName = ParseString("InputFontName");
                }
                return _inputFontName;
            }
        }
        private string _inputFontName = "font";
        /// <summary>
        /// 输入框文字大小
        /// </summary>
        protected float InputFontSize {
            get {
                if (_inputFontSize == -1) {
                    _inputFontSize = ParseFloat("InputFontSize");
                }
                return _inputFontSize;
            }
        }
        private float _inputFontSize = -1;
        /// <summary>
        /// 输入框文字的排列方式
        /// </summary>
        protected HorzAlignment InputFontAlign {
            get {
                if (!_inputFontAlign.HasValue) {
                    // Sets the horizontal alignment of the text inside each styled TextEdit.
                    string value = GetConfigValue("InputFontAlign", "Default");
                    HorzAlignment align;
                    if (Enum.TryParse<HorzAlignment>(value, out align)) {
                        _inputFontAlign = align;
                    } else {
                        _inputFontAlign = HorzAlignment.Default;
                    }
                }
                return _inputFontAlign.Value;
            }
        }
        private HorzAlignment? _inputFontAlign = null;
        /// <summary>
        /// 输入框宽度
        /// </summary>
        protected int InputWidth {
            get {
                if (_inputWidth == -1) {
                    _inputWidth = ParseInt("InputWidth");
                }
                return _inputWidth;
            }
        }
        private int _inputWidth = -1;
        /// <summary>
        /// 输入框高度
        /// </summary>
        protected int InputHeight {
            get {
                if (_inputHeight == -1) {
                    _inputHeight = ParseInt("InputHeight");
                }
                return _inputHeight;
            }
        }
        private int _inputHeight = -1;

        /// <summary>
        /// 是否填充选项卡头
        /// </summary>
        protected bool TabHeaderFill {
            get {
                if (!_tabHeaderFill.HasValue) {
                    // bool.TryParse accepts true or false in any letter case; any other text
                    // leaves TabHeaderFill false.
                    string value = GetConfigValue("TabHeaderFill", "false");
                    bool isFill;
                    if (bool.TryParse(value, out isFill)) {
                        _tabHeaderFill = isFill;
                    } else {
                        _tabHeaderFill = false;
                    }
                }
                return _tabHeaderFill.Value;
            }
        }
        private bool? _tabHeaderFill = null;
        /// <summary>
        /// 选项卡头部宽度
        /// </summary>
        protected int TabHeaderWidth {
            get {
                if (_tabHeaderWidth == -1) {
                    // TabHeaderWidth is 0 when absent or non-positive, and SetTabbedControlGroup
                    // then leaves TabPageWidth unchanged.
                    _tabHeaderWidth = ParseInt("TabHeaderWidth");
                }
                return _tabHeaderWidth;
            }
        }
        private int _tabHeaderWidth = -1;
        /// <summary>
        /// 选项卡头部文字字体
        /// </summary>
        protected string TabHeaderFontName {
            get {
                if (_tabHeaderFontName.Equals("font")) {
                    // Tab header font settings apply to both the normal and the hot-tracked header
                    // of each captioned group.
                    _tabHeaderFontName = ParseString("TabHeaderFontName");
                }
                return _tabHeaderFontName;
            }
        }
        private string _tabHeaderFontName = "font";
        /// <summary>
        /// 选项卡头部文字大小
        /// </summary>
        protected float TabHeaderFontSize {
            get {
                if (_tabHeaderFontSize == -1) {
                    _tabHeaderFontSize = ParseFloat("TabHeaderFontSize");
                }
                return _tabHeaderFontSize;
            }
        }
        private float _tabHeaderFontSize = -1;
        /// <summary>
        /// 选项卡头部文字的排列方式
        /// </summary>
        protected HorzAlignment TabHeaderAlign {
            get {
                if (!_tabHeaderAlign.HasValue) {
                    string value = GetConfigValue("TabHeaderAlign", "Default");
                    HorzAlignment align;
                    if (Enum.TryParse<HorzAlignment>(value, out align)) {
                        _tabHeaderAlign = align;
                    } else {
                        _tabHeaderAlign = HorzAlignment.Default;
                    }
                }
                return _tabHeaderAlign.Value;
            }
        }
        private HorzAlignment? _tabHeaderAlign = null;

        /// <summary>
        /// 表格头部文字字体
        /// </summary>
        protected string GridHeaderFontName {
            get {
                if (_gridHeaderFontName.Equals("font")) {
                    // Grid header font settings style the column header panel of GridView main
                    // views, separately from the row font.
                    _gridHeaderFontName = ParseString("GridHeaderFontName");
                }
                return _gridHeaderFontName;
            }
        }
        private string _gridHeaderFontName = "font";
        /// <summary>
        /// 表格头部文字大小
        /// </summary>
        protected float GridHeaderFontSize {
            get {
                if (_gridHeaderFontSize == -1) {
                    _gridHeaderFontSize = ParseFloat("GridHeaderFontSize");
                }
                return _gridHeaderFontSize;
            }
        }
        private float _gridHeaderFontSize = -1;
        /// <summary>
        /// 表格头部文字的排列方式
        /// </summary>
        protected HorzAlignment GridHeaderAlign {
            get {
                if (!_gridHeaderAlign.HasValue) {
                    string value = GetConfigValue("GridHeaderAlign", "Default");
                    HorzAlignment align;
                    if (Enum.TryParse<HorzAlignment>(value, out align)) {
                        _gridHeaderAlign = align;
                    } else {
                        _gridHeaderAlign = HorzAlignment.Default;
                    }
                }
                return _gridHeaderAlign.Value;
            }
        }
        private HorzAlignment? _gridHeaderAlign = null;
        /// <summary>
        /// 表格头部高度
        /// </summary>
        protected int GridHeaderHeight {
            get {
                if (_gridHeaderHeight == -1) {
                    // Sets ColumnPanelRowHeight only when this is a positive configured value.
                    _gridHeaderHeight = ParseInt("GridHeaderHeight");
                }
                return _gridHeaderHeight;
            }
        }
        private int _gridHeaderHeight = -1;
        /// <summary>
        /// 表格行文字字体
        /// </summary>
        protected string GridRowFontName {
            get {
                if (_gridRowFontName.Equals("font")) {
                    // Grid row font settings style the data rows of every styled GridView.
                    _gridRowFontName = ParseString("GridRowFontName");
                }
                return _gridRowFontName;
            }
        }
        private string _gridRowFontName = "font";
        /// <summary>
        /// 表格行文字大小
        /// </summary>
        protected float GridRowFontSize {
            get {
                if (_gridRowFontSize == -1) {
                    _gridRowFontSize = ParseFloat("GridRowFontSize");
                }
                return _gridRowFontSize;
            }
        }
        private float _gridRowFontSize = -1;

        /// <summary>
        /// 树递归节点头部文字字体
        /// </summary>
        protected string TreeHeaderFontName {
            get {
                // The tree settings follow the same read-once pattern, each keyed in appSettings
                // by its own property name.
                if (_treeHeaderFontName.Equals("font")) {
                    _treeHeaderFontName = ParseString("TreeHeaderFontName");
                }
                return _treeHeaderFontName;
            }
        }
        private string _treeHeaderFontName = "font";
        /// <summary>
        /// 树递归节点头部文字大小
        /// </summary>
        protected float TreeHeaderFontSize {
            get {
                if (_treeHeaderFontSize == -1) {
                    _treeHeaderFontSize = ParseFloat("TreeHeaderFontSize");
                }
                return _treeHeaderFontSize;
            }
        }
        private float _treeHeaderFontSize = -1;
        /// <summary>
        /// 树递归节点头部文字的排列方式
        /// </summary>
        protected HorzAlignment TreeHeaderAlign {
            get {
                if (!_treeHeaderAlign.HasValue) {
                    string value = GetConfigValue("TreeHeaderAlign", "Default");
                    HorzAlignment align;
                    if (Enum.TryParse<HorzAlignment>(value, out align)) {
                        _treeHeaderAlign = align;
                    } else {
                        _treeHeaderAlign = HorzAlignment.Default;
                    }
                }
                return _treeHeaderAlign.Value;
            }
        }
        private HorzAlignment? _treeHeaderAlign = null;
        /// <summary>
        /// 树递归节点头部高度
        /// </summary>
        protected int TreeHeaderHeight {
            get {
                if (_treeHeaderHeight == -1) {
                    // Like the other integer settings, TreeHeaderHeight is 0 when absent,
                    // unparseable or not positive.
                    _treeHeaderHeight = ParseInt("TreeHeaderHeight");
                }
                return _treeHeaderHeight;
            }
        }
        private int _treeHeaderHeight = -1;
        /// <summary>
        /// 树递归节点行文字字体
        /// </summary>
        protected string TreeRowFontName {
            get {
                if (_treeRowFontName.Equals("font")) {
                    _treeRowFontName = ParseString("TreeRowFontName");
                }
                return _treeRowFontName;
            }
        }
        private string _treeRowFontName = "font";
        /// <summary>
        /// 树递归节点行文字大小
        /// </summary>
        protected float TreeRowFontSize {
            get {
                if (_treeRowFontSize == -1) {
                    _treeRowFontSize = ParseFloat("TreeRowFontSize");
                }
                return _treeRowFontSize;
            }
        }
        private float _treeRowFontSize = -1;

        #endregion
    }
}
