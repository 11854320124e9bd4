/*
 * Code-behind for the formula editor, delegating almost all work to a FormulaEditViewModel that is
 * created at construction and set as DataContext. Text picked in the expression selector or the
 * cell selector is routed through SelectedValue and inserted at the caret of the active tab's text
 * box. Buttons raise BtnClickCommand or FormulaSaveCommand with a method name as the parameter,
 * and the shared handler passes that name to InvokeMethodHelper along with this control. Most
 * public actions call one view-model method and then show either its out message or a fixed
 * success text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.Model;

namespace Beldevo.Year_2020_Rep.Formula.View
{
    /// <summary>
    /// UcFormulaEdit.xaml 的交互逻辑
    /// </summary>
    public partial class UcFormulaEdit : UserControl
    {
        public static RoutedCommand BtnClickCommand = new RoutedCommand();
        public static RoutedCommand FormulaSaveCommand = new RoutedCommand();

        public UcFormulaEdit()
        {
            InitializeComponent();
            // DataInitial must run first, because the command handlers and selector callbacks
            // registered next all go through ViewModel.
            this.DataInitial();
            this.BtnCommandBinding();
            this.RegisterEvent();
        }

        private void DataInitial()
        {
            if (!CommentConfig.SystemFormulaCanEdite)
            {
                this.SystemFormula.Visibility = Visibility.Collapsed;
            }

            // Resets a static page index on FormulaListViewModel each time an editor is
            // constructed.
            FormulaListViewModel.LastPageIndex = 0;
            this.ViewModel = new FormulaEditViewModel();
            // The editor reuses the cell selector's Mappings only when its DataContext is a
            // SelectCellViewModel; otherwise the new view model's own value stays.
            SelectCellViewModel viewModel = this.ucSelectCell.DataContext as SelectCellViewModel;
            if (viewModel != null)
            {
                this.ViewModel.Mappings = viewModel.Mappings;
            }
            this.DataContext = ViewModel;

            this.InvokeMethod = new InvokeMethodHelper();
        }

        private FormulaEditViewModel ViewModel
        {
            get;
            set;
        }

        private InvokeMethodHelper InvokeMethod
        {
            get;
            set;
        }

        private void BtnCommandBinding()
        {
            CommandBinding commandBinding = new CommandBinding(BtnClickCommand, CommandBinding_Executed);
            this.CommandBindings.Add(commandBinding);

            // Only FormulaSaveCommand has a CanExecute check, so its buttons follow
            // CanFormulaSave.
            CommandBinding commandBinding1 = new CommandBinding(FormulaSaveCommand, CommandBinding_Executed, CanFormulaSaveExecuteHandler);
            this.CommandBindings.Add(commandBinding1);
        }

        private void RegisterEvent()
        {
            this.SelectExpression.SelectedExpressionStr = SelectedValue;
            this.ucSelectCell.SelectedSellStr = SelectedValue;
        }

        private void SelectedValue(string param)
        {
            // The keyword all gets only a trailing space, while any other text is padded on both
            // sides, e.g. sum becomes " sum ".
            if (param == "all")
            {
                param = String.Format("{0} ", param);
            }
            else
            {
                param = String.Format(" {0} ", param);
            }

            // Tab 0 edits the formula item; every other tab edits the intermediate result.
            if (this.formulaTabCon.SelectedIndex == 0)
            {
                FormuleItemAppentText(param);
            }
            else
            {
                IntermediateResultsAppendText(param);
            }
        }

        private void IntermediateResultsAppendText(string param)
        {
            // These two source names lose their padding and get the current table name as a
            // prefix, e.g. table T and text X give T_X.
            if (FormulaCommentString.Sourcelsgxdm == param.Trim()
                || FormulaCommentString.Sourcedqdm == param.Trim())
            {
                string viewTableName = this.ucSelectCell.CurrentTableName;
                param = String.Format("{0}_{1}", viewTableName, param.Trim());
            }

            int index = 0;
            int offset = param.IndexOf('(');
            index = this.tbxIntermediateResults.SelectionStart;
            this.ViewModel.IntermediateResult.Formula = this.ViewModel.IntermediateResult.Formula.Insert(index, param);
            // Without a parenthesis the caret lands after the inserted text; with one it lands
            // just after the first '(', e.g. caret 4 and " f(x) " give caret 7, between the
            // parentheses.
            if (offset == -1)
            {
                this.tbxIntermediateResults.SelectionStart = index + param.Length;
            }
            else
            {
                this.tbxIntermediateResults.SelectionStart = index + offset + 1;
            }
            this.tbxIntermediateResults.Focus();
        }

        private void FormuleItemAppentText(string param)
        {
            string temp = param.Trim();

            if (FormulaCommentString.Sourcelsgxdm == temp
                || FormulaCommentString.Sourcedqdm == temp)
            {
                string viewTableName = this.ucSelectCell.CurrentTableName;
                // For these source names the view model rewrites the untrimmed text using the
                // current table name before it is inserted.
                param = this.ViewModel.GetSourcelsgxdm(param, viewTableName);
            }

            int index = 0;
            int offset = param.IndexOf('(');
            index = this.tbxFormula.SelectionStart;
            this.ViewModel.FormulaItem.Formula = this.ViewModel.FormulaItem.Formula.Insert(index, param);
            if (offset == -1)
            {
                this.tbxFormula.SelectionStart = index + param.Length;
            }
            else
            {
                this.tbxFormula.SelectionStart = index + offset + 1;
            }
            this.tbxFormula.Focus();
        }

        private void FormulaCheck()
        {
            string msg = string.Empty;
            // On failure msg holds the view model's explanation; on success it is replaced by a
            // fixed confirmation.
            if (this.ViewModel.CheckFormula(out msg))
            {
                msg = "测试公式成功！";
            }
            this.ShowMsg(msg);
        }

        public void FormulaSave()
        {
            string msg = string.Empty;
            if (this.ViewModel.FormulaSave(out msg))
            {
                msg = "保存公式成功！";
            }
            this.ShowMsg(msg);
        }

        public void FormulaNew()
        {
            this.ViewModel.FormulaNew();
        }

        public void FormulaReset()
        {
            this.ViewModel.FormulaReset();
        }

        public void IntermediateResultNew()
        {
            this.ViewModel.IntermediateResultNew();
        }

        public void IntermediateResultSave()
        {
            string msg = string.Empty;
            if (this.ViewModel.IntermediateResultSave(out msg))
            {
                msg = "保存公式成功！";
            }
            this.ShowMsg(msg);
        }

        public void IntermediateResultsDelet()
        {
            this.ViewModel.IntermediateResultsDelet();
        }

        //编辑查看系统生成的公式
        public void ShowSysFormula()
        {
            this.ViewModel.ShowSysFormula();
        }

        //编辑查看自定义公式
        public void ShowSelfFormula()
        {
            this.ViewModel.ShowSelfFormula();
        }

        //公式传入参数并运行
        public void FormulaRun()
        {
            string msg = string.Empty;
            // The formula is saved before running, and the parameter window opens modally only if
            // the save succeeds; otherwise the save error is shown.
            if (this.ViewModel.FormulaSave(out msg))
            {
                FormulaView.FormulaParams.WinFomulaParamxaml win = new FormulaView.FormulaParams.WinFomulaParamxaml();
                win.SetFomulaParam(ViewModel.FormulaItem);
                win.ShowDialog();
            }
            else
            {
                this.ShowMsg(msg);
            }
        }

        //编译所有的公式
        public void CompileAllFormulaToDll()
        {
            this.ucLoadwait.Visibility = System.Windows.Visibility.Visible;
            // The compile is queued at Background priority on this control's own dispatcher, so
            // the loading indicator can render before the work runs on the UI thread; the
            // indicator is hidden only after the modal message box closes.
            this.Dispatcher.BeginInvoke(new Action(() => 
            {
                string msg = "";
                try
                {
                    if (this.ViewModel.CompileAllFormulaToDll(out msg))
                    {
                        msg = "生成成功！";
                    }
                }
                catch (Exception e)
                {
                    // Any exception from compiling becomes the failure message instead of escaping
                    // the dispatcher callback.
                    msg = string.Format("生成失败：{0}", e.Message);
                }
                
                this.ShowMsg(msg);
                this.ucLoadwait.Visibility = System.Windows.Visibility.Collapsed;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        //跳转到上一个条目
        public void Previous()
        {
            // A false return from the view model's navigation is reported with a fixed notice;
            // Next follows the same pattern.
            if (this.ViewModel.Previous() == false)
            {
                this.ShowMsg("已经是第一个条目！");
            }
        }

        //跳转到下一个条目
        public void Next()
        {
            if (this.ViewModel.Next() == false)
            {
                this.ShowMsg("已经是最后一个条目！");
            }
        }


        private void ShowMsg(string msg)
        {
            MessageBox.Show(msg);
        }

        private void CanFormulaSaveExecuteHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.ViewModel.CanFormulaSave())
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }

        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter is expected to be text naming a method of this control, and
            // that name is handed to InvokeMethodHelper together with this control.
            string methodName = e.Parameter.ToString();
            this.InvokeMethod.InvokeMethod(this, methodName);
        }

        public bool NeedCompile()
        {
            return this.ViewModel.NeedCompile();
        }

    }
}
