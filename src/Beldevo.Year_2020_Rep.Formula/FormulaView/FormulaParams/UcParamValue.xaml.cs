/*
 * Pairs a label with a text box for one formula parameter, exposing the label content as the
 * parameter name and the text box text as its value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Beldevo.Year_2020_Rep.Formula.FormulaView.FormulaParams
{
    /// <summary>
    /// UcParamValue.xaml 的交互逻辑
    /// </summary>
    public partial class UcParamValue : UserControl
    {
        public UcParamValue()
        {
            InitializeComponent();
        }

        public string FomulaParamName
        {
            get { return lblParam.Content.ToString(); }
            set { lblParam.Content = value; }
        }

        public string FomulaParamValue
        {
            get { return tbxParam.Text; }
            set { tbxParam.Text = value; }
        }      
    }
}
