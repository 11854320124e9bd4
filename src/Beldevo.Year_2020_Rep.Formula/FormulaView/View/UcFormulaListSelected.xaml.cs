/*
 * Hosts a formula list and hands its work to its own FormulaListViewModel, which it creates with a
 * 5000-item page size and binds as the data context; both Load overloads just forward their
 * arguments to that view model.
 */
using Beldevo.Year_2020_Rep.Formula.FormulaView.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Beldevo.Year_2020_Rep.Formula.View
{
    /// <summary>
    /// UcFormulaListSelected.xaml 的交互逻辑
    /// </summary>
    public partial class UcFormulaListSelected : UserControl
    {
        //它应该拥有自己的ViewModel
        private FormulaListViewModel ViewModel { get; set; }
        public UcFormulaListSelected()
        {
            InitializeComponent();
            ViewModel = new FormulaListViewModel();
            ViewModel.PageSize = 5000;
            DataContext = this.ViewModel;
        }

        public void Load(int sfzdy = 1, bool? canRuan = null)
        {
            this.ViewModel.Load(sfzdy, canRuan);
        }

        public void Load(WinFormulaListSelectedViewModel wvm, int sfzdy, bool? canRuan)
        {
            this.ViewModel.Load(wvm, sfzdy, canRuan);
        }


    }
}
