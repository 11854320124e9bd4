/*
 * Shows the data of a FormulaNotPassCountListViewModel. The view model is created and bound as
 * DataContext in the constructor, while its LoadData runs only when the Loaded event fires, so the
 * work is deferred from construction until the window is ready.
 */
using System.Windows;
using System.Windows.Controls;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Configuration.DbOperate;
using Beldevo.Year_2020_Rep.Formula.DbOperate;
using Beldevo.Year_2020_Rep.Formula.View;
using Beldevo.Year_2020_Rep.JTableLib;
using Beldevo.Year_2020_Rep.Unity;

namespace Beldevo.Year_2020_Rep.Formula.FormulaView
{
    /// <summary>
    /// WinFormulaNotPassCountList.xaml 的交互逻辑
    /// </summary>
    public partial class WinFormulaNotPassCountList : Window
    {
        private FormulaNotPassCountListViewModel ViewModel
        {
            get;
            set;
        }

        public WinFormulaNotPassCountList()
        {
            InitializeComponent();
            this.ViewModel = new FormulaNotPassCountListViewModel();
            this.DataContext = ViewModel;
            this.Loaded += WinFormulaNotPassCountList_Loaded;
        }

        void WinFormulaNotPassCountList_Loaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel.LoadData();
        }
    }
}
