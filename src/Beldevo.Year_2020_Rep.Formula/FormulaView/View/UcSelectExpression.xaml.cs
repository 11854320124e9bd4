/*
 * Code-behind that fills a wrap panel with one button per entry of
 * FormulaCommentString.ExpressionDmStr and passes a clicked button's text to
 * SelectedExpressionStr.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Beldevo.Year_2020_Rep.Formula.Service;

namespace Beldevo.Year_2020_Rep.Formula.View
{
    /// <summary>
    /// UcSelectExpression.xaml 的交互逻辑：选择运算符、函数和代码
    /// </summary>
    public partial class UcSelectExpression : UserControl
    {
        public UcSelectExpression()
        {
            InitializeComponent();
            foreach (string dm in FormulaCommentString.ExpressionDmStr)
            {
                // The buttons get no handler of their own, so their clicks reach Expression_Click
                // as routed events.
                this.wpExpression.Children.Add(new Button { Content = dm });
            }
        }

        /// <summary>
        /// 点击按钮时回传按钮上的文字
        /// </summary>
        public Action<string> SelectedExpressionStr
        {
            get;
            set;
        }

        private void Expression_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource identifies which button was clicked; any other source is ignored.
            Button button = e.OriginalSource as Button;
            if (button != null && this.SelectedExpressionStr != null)
            {
                this.SelectedExpressionStr(button.Content.ToString());
            }
        }
    }
}
