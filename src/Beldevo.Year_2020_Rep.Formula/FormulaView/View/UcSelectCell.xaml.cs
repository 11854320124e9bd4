/*
 * Code-behind for the cell picker. Its list shows the names of all positioned cells of the mapping
 * held by its SelectCellViewModel, and a double-click passes the selected name to SelectedSellStr.
 * The list is rebuilt when the control is created and whenever the mapping combo box changes
 * selection.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Beldevo.Year_2020_Rep.FormulaService;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;

namespace Beldevo.Year_2020_Rep.Formula.View
{
    /// <summary>
    /// UcSelectCell.xaml 的交互逻辑：选择表格单元格
    /// </summary>
    public partial class UcSelectCell : UserControl
    {
        public UcSelectCell()
        {
            InitializeComponent();
            // The view model is set before ShowCells, so the first list reflects its initial
            // Mapping.
            this.DataContext = new SelectCellViewModel();
            this.ShowCells();
        }

        /// <summary>
        /// 双击单元格时回传单元格名称
        /// </summary>
        public Action<string> SelectedSellStr
        {
            get;
            set;
        }

        /// <summary>
        /// 当前表格名称
        /// </summary>
        public string CurrentTableName
        {
            get
            {
                ModelJTableMapping mapping = this.CurrentMapping;
                // Null when the DataContext is not a SelectCellViewModel or holds no mapping.
                return mapping == null ? null : mapping.DataTableName;
            }
        }

        /// <summary>
        /// 当前表格映射
        /// </summary>
        private ModelJTableMapping CurrentMapping
        {
            get
            {
                SelectCellViewModel viewModel = this.DataContext as SelectCellViewModel;
                return viewModel == null ? null : viewModel.Mapping;
            }
        }

        /// <summary>
        /// 显示当前表格中有位置的单元格
        /// </summary>
        private void ShowCells()
        {
            ModelJTableMapping mapping = this.CurrentMapping;
            if (mapping == null)
            {
                this.lbxCell.ItemsSource = null;
                return;
            }
            // Only items with a position are listed, so code columns are left out. The names come
            // from GetCellName, e.g. "j1_3_5".
            this.lbxCell.ItemsSource = mapping.Items
                .Where(item => item.OrgPosition != null && item.OrgPosition.Length > 0)
                .Select(item => MappingCellHelper.GetCellName(mapping, item))
                .ToList();
        }

        /// <summary>
        /// Reads CurrentMapping again, so the list follows whatever Mapping the view model holds
        /// when this runs.
        /// </summary>
        private void cbxMapping_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.ShowCells();
        }

        private void lbxCell_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Nothing is sent when no item is selected or no callback is set.
            string cellName = this.lbxCell.SelectedItem as string;
            if (cellName != null && this.SelectedSellStr != null)
            {
                this.SelectedSellStr(cellName);
            }
        }
    }
}
