/*
 * Example main window whose button opens the formula-selection dialog and, when that dialog is
 * confirmed, the list of not-passed counts.
 */
using System.Windows;
using Beldevo.Year_2020_Rep.Formula.FormulaView;

namespace FormulaEditor
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 选择要运行的公式，确定后显示未通过统计
        /// </summary>
        private void BtnRunFormula_Click(object sender, RoutedEventArgs e)
        {
            WinFormulaListSelected win = new WinFormulaListSelected { Owner = this };
            // The count list opens only when the selection dialog returns true, so cancelling or
            // closing it shows nothing further.
            if (win.ShowDialog() == true)
            {
                new WinFormulaNotPassCountList { Owner = this }.ShowDialog();
            }
        }
    }
}
