/*
 * Maps a formula's SFZDY value to the "system formula" checkbox and back.
 */
using System;
using System.Windows.Data;

namespace Beldevo.Year_2020_Rep.Formula.View
{
    /// <summary>
    /// 公式的 SFZDY 与“系统公式”勾选：1 系统公式 ↔ 勾选，2 自定义公式 ↔ 不勾选
    /// </summary>
    public class SystemFormulaConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not the int 1, including null, shows as unchecked.
            return value is int && (int)value == 1;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything other than true, including null, is stored as 2.
            return value is bool && (bool)value ? 1 : 2;
        }
    }
}
