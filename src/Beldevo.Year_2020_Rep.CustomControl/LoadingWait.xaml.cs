/*
 * Code-behind for a loading overlay user control; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace Beldevo.Year_2020_Rep.CustomControl
{
    /// <summary>
    /// LoadingWait.xaml 的交互逻辑：覆盖父级的加载中遮罩
    /// </summary>
    public partial class LoadingWait : UserControl
    {
        public LoadingWait()
        {
            InitializeComponent();
        }
    }
}
