// 替身：DevExpress.XtraGrid（DevExpress WinForms 不可得），建在 DataGridView 上，只含本项目用到的类型与成员。
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView
    {
        public GridControl()
        {
            MainView = new GridView(this);
        }

        public object MainView { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridOptionsView
    {
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
    }

    public class GridOptionsCustomization
    {
        public bool AllowFilter { get; set; } = true;
    }

    public class GridOptionsBehavior
    {
        public bool Editable { get; set; } = true;
    }

    public class GridViewAppearances
    {
        public AppearanceObject Row { get; } = new AppearanceObject();
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
    }

    /// <summary>
    /// 表格视图：设置写到所属的 DataGridView 上
    /// </summary>
    public class GridView
    {
        private readonly DataGridView grid;

        public GridView(DataGridView grid)
        {
            this.grid = grid;
            grid.Layout += (s, e) => Apply();
            grid.HandleCreated += (s, e) => Apply();
        }

        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
        public GridViewAppearances Appearance { get; } = new GridViewAppearances();
        public int ColumnPanelRowHeight { get; set; }

        /// <summary>
        /// ShowGroupPanel and AllowFilter are stored but never applied, so this stub shows no group
        /// panel or filter UI, whereas in DevExpress they turn the grid's group panel and column
        /// filtering on or off.
        /// </summary>
        private void Apply()
        {
            grid.RowHeadersVisible = OptionsView.ShowIndicator;
            grid.ReadOnly = !OptionsBehavior.Editable;
            grid.DefaultCellStyle.Font = Appearance.Row.Font;
            grid.ColumnHeadersDefaultCellStyle.Font = Appearance.HeaderPanel.Font;
            if (ColumnPanelRowHeight > 0 && grid.ColumnHeadersHeight != ColumnPanelRowHeight)
            {
                grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                grid.ColumnHeadersHeight = ColumnPanelRowHeight;
            }
        }
    }
}
