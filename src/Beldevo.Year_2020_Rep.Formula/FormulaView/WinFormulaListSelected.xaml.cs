/*
 * Hosts the formula selection dialog, pairing WinFormulaListSelectedViewModel with formula list
 * controls and reacting to the arguments it forwards. Filter and run-set changes reload the lists.
 * "Close" ends the dialog with false, while "Ok" and "TempOk" end it with true only when the
 * shared collection has a runnable formula, otherwise showing a prompt.
 */
using Beldevo.Year_2020_Rep.Formula.FormulaView.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Beldevo.Year_2020_Rep.Formula.FormulaView
{
    /// <summary>
    /// WinFormulaListSelected.xaml 的交互逻辑
    /// </summary>
    public partial class WinFormulaListSelected : Window
    {

        private FormulaView.ViewModel.WinFormulaListSelectedViewModel ViewModel { get; set; }

        //是否为选择公式时的保存公式
        public bool TempOk { get; set; }
        public WinFormulaListSelected()
        {
            InitializeComponent();

            ViewModel = new WinFormulaListSelectedViewModel();
            DataContext = this.ViewModel;
            // The SystemFormula lists use 1 and the SelfFormula lists use 2 as the first argument;
            // the Canrun lists pass true where these pass false.
            SystemFormula.Load(1,false);
            SelfFormula.Load(2,false);
            this.ViewModel.StringArgCommandHandler += ViewModel_StringArgCommandHandler;
        }

        private void ViewModel_StringArgCommandHandler(string arg)
        {
            switch (arg)
            {
                case "select":
                    select();
                    break;
                case "AddCanRun":
                case "RemoveCanRun":
                    ReLoadAlldate();
                    break;
                case "Close":  //关闭窗体
                    DialogResult = false;
                    break;
                case "Ok":  //关闭窗体
                    if (ViewModel.CanRun())
                    {
                        DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show("请选择要运行的公式！");
                    }
                    break;
                case "TempOk":        //选择公式的时候
                    if (ViewModel.CanRun())
                    {
                        // This is set before DialogResult, so it is already true when the dialog
                        // closes and the caller reads it.
                        TempOk = true;
                        DialogResult = true;

                    }
                    else
                    {
                        MessageBox.Show("请选择要运行的公式！");
                    }
                    break;
            }
        }
        /// <summary>
        /// 重新加载
        /// </summary>
        private void ReLoadAlldate()
        {            
            // Reloads the filtered lists with the current view model, then the two runnable lists,
            // so both reflect the flags just changed by AddCanRun or RemoveCanRun.
            select();
            SystemFormulaCanrun.Load(1,true);
            SelfFormulaCanrun.Load(2,true);
        }
        private void select()
        {
            SystemFormula.Load(ViewModel,1,false);
            SelfFormula.Load(ViewModel,2,false);
        }
    }
}
