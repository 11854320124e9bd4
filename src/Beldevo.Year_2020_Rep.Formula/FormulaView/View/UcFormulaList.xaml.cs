/*
 * Code-behind for the formula list control. It owns a FormulaListViewModel, forwards sorting and
 * row selection to that view model's commands, and raises OnEditedItemHandler with the formula
 * under a double-clicked row. Load passes the formula kind on to the view model, HideButtons
 * collapses the delete and cover-import buttons, and unloading the control calls the view model's
 * Unload.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Beldevo.Model;

namespace Beldevo.Year_2020_Rep.Formula.View
{
    /// <summary>
    /// UcFormulaList.xaml 的交互逻辑：公式列表
    /// </summary>
    public partial class UcFormulaList : UserControl
    {
        /// <summary>
        /// 双击公式条目时触发，传出要编辑的公式
        /// </summary>
        public event Action<object, ModelFormulaItem> OnEditedItemHandler;

        //它应该拥有自己的ViewModel
        private FormulaListViewModel ViewModel { get; set; }

        public UcFormulaList()
        {
            InitializeComponent();
            // The view model is linked back to this control before it becomes the DataContext.
            this.ViewModel = new FormulaListViewModel();
            this.ViewModel.LinkedUserControl = this;
            this.DataContext = this.ViewModel;
            // DataGridRow.Selected is a routed event raised by each row, so one handler added on
            // the grid receives every row's selection.
            this.dgFormula.AddHandler(DataGridRow.SelectedEvent, new RoutedEventHandler(this.DataGridRow_Selected));
        }

        /// <summary>
        /// 加载公式
        /// </summary>
        /// <param name="sfzdy">1 系统公式，2 自定义公式</param>
        public void Load(int sfzdy)
        {
            this.ViewModel.Load(sfzdy);
        }

        /// <summary>
        /// 隐藏修改列表的按钮（删除、覆盖导入）
        /// </summary>
        public void HideButtons()
        {
            this.btnDelete.Visibility = Visibility.Collapsed;
            this.btnCoverImport.Visibility = Visibility.Collapsed;
        }

        private void dgFormula_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // The sorting arguments go to EventCommand. The grid's own sorting still runs unless
            // the command marks the event handled.
            this.ViewModel.EventCommand.Execute(e);
        }

        private void DataGridRow_Selected(object sender, RoutedEventArgs e)
        {
            this.ViewModel.SelectChangeCommand.Execute(e);
        }

        private void dgFormula_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // ContainerFromElement walks up from the clicked element to its row, so a double-click
            // on a header or empty space finds no row and raises nothing.
            DataGridRow row = ItemsControl.ContainerFromElement(this.dgFormula, e.OriginalSource as DependencyObject) as DataGridRow;
            ModelFormulaItem item = row == null ? null : row.Item as ModelFormulaItem;
            if (item != null && this.OnEditedItemHandler != null)
            {
                this.OnEditedItemHandler(this, item);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloaded can fire each time the control leaves the visual tree, not just once.
            this.ViewModel.Unload();
        }
    }
}
