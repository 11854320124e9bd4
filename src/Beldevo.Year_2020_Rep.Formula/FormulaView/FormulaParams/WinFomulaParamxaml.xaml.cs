/*
 * Collects values for a formula's input parameters and runs the formula with them. SetFomulaParam
 * must be called first: it stores the formula item, hands it to a fresh FormulaEditViewModel and
 * adds one UcParamValue row for each ParamType.变量 or ParamType.公式参数 parameter. On the button
 * click, GetParamDic builds a name-to-value dictionary from those rows plus the ParamType.匹配条件
 * parameters, the view model's FormulaRun executes it, and the result or error text is shown in a
 * message box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Beldevo.Model;

namespace Beldevo.Year_2020_Rep.Formula.FormulaView.FormulaParams
{
    /// <summary>
    /// WinFomulaParamxaml.xaml 的交互逻辑
    /// </summary>
    public partial class WinFomulaParamxaml : Window
    {
        private ModelFormulaItem CurrentModelFormulaItem;
        private View.FormulaEditViewModel ViewModel;

        public WinFomulaParamxaml()
        {
            InitializeComponent();
            ViewModel = new View.FormulaEditViewModel();
        }

        public void SetFomulaParam(ModelFormulaItem mfi)
        {
            // The same item is kept here for GetParamDic and given to the view model that runs the
            // formula.
            this.ViewModel.FormulaItem = this.CurrentModelFormulaItem = mfi;
            foreach (var item in mfi.ModelParamMapColumnList)
            {
                if (item.ParamType == (int)ParamType.变量 || item.ParamType == (int)ParamType.公式参数)
                {
                    this.AddControl(item.ParamName);
                }
            }
        }

        private void AddControl(string item)
        {
            UcParamValue ucParamValue = new UcParamValue();
            // The colon is only for display, and GetParamDic trims it off to recover the
            // dictionary key.
            ucParamValue.FomulaParamName = item + ":";
            ucParamValue.Margin = new Thickness(0, 5, 10, 0);
            content.Children.Add(ucParamValue);
        }

        public Dictionary<string, string> GetParamDic()
        {
            Dictionary<string, string> paramDic = new Dictionary<string, string>();
            foreach (var item in this.CurrentModelFormulaItem.ModelParamMapColumnList)
            {
                if (item.ParamType == (int)ParamType.匹配条件)
                {
                    // Parameters of this type get no input row and map to their own name;
                    // Dictionary.Add throws on a duplicate name, which Button_Click catches and
                    // shows as the message.
                    paramDic.Add(item.ParamName, item.ParamName);
                }
            }
            foreach (var item in content.Children)
            {
                if (item is UcParamValue)
                {
                    UcParamValue ucp = item as UcParamValue;
                    // Trim(':') strips colons from both ends, so the label text "Rate:" gives back
                    // the key "Rate".
                    paramDic.Add(ucp.FomulaParamName.Trim(':'), ucp.FomulaParamValue);
                }
            }
            return paramDic;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string str = "";
            try
            {
                var dic = GetParamDic();
                object result = ViewModel.FormulaRun(dic);
                if (result is string[])
                {
                    string[] temp = result as string[];
                    foreach (string item in temp)
                    {
                        // An array result is joined with a trailing separator, e.g. {"a","b"}
                        // becomes "a;b;", and an empty array leaves the text empty, so "pass" is
                        // shown.
                        str = str + item + ";";
                    }
                }
                else
                {
                    str = result.ToString();
                }
            }
            catch (Exception ex)
            {
                str = ex.Message;
            }
            if (string.IsNullOrEmpty(str))
            {
                str = "pass";
            }
            MessageBox.Show(str);
        }
    }
}
