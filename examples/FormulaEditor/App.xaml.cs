/*
 * Example application object that turns on system-formula editing at startup, before any window is
 * created.
 */
using System.Windows;
using Beldevo.Year_2020_Rep.Model;

namespace FormulaEditor
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            //管理员使用：允许编辑系统公式，需在创建窗体前设置
            CommentConfig.SystemFormulaCanEdite = true;
        }
    }
}
