/*
 * Turns a bound ObservableCollection<ModelFormulaItem> into a bracketed, comma-separated text of
 * each item's Formula, for one-way display.
 */
using Beldevo.Model;
using System;
using System.Linq;
using System.Windows.Data;

namespace Beldevo.Year_2020_Rep.Formula.View
{
    public class IntermediateResultsConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            var fList = value as System.Collections.ObjectModel.ObservableCollection<ModelFormulaItem>;
            // Null, any other type and an empty collection all show nothing; two items with
            // formulas A+B and C give "[A+B, C]".
            if (fList == null || fList.Count==0)
            {
                return null;
            }
            string[] ss = new string[fList.Count];
            for (int i=0;i<fList.Count;i++)
            {
                ss[i] = fList[i].Formula;
            }

            return $"[{string.Join(", ", ss)}]";

        }
        /// <summary>
        /// Always returns null, so edits are never converted back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
