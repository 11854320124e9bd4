/*
 * Exports a DataTable to an .xlsx file chosen by the user, renaming columns to titles taken from a
 * head list before MiniExcel writes the result.
 */
using Microsoft.Win32;
using MiniExcelLibs;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Beldevo.Year_2020_Rep.CustomControl
{
    /// <summary>
    /// Excel 导出（GemBox.Spreadsheet 不可用，写入交给 MiniExcel）
    /// </summary>
    public static class GemBoxExcelHelper
    {
        /// <summary>
        /// 选择保存位置并导出表格，表头为 head 中的 {列名, 标题}
        /// </summary>
        public static bool ExportToExcel(DataTable table, string name, List<string[]> head)
        {
            // The save dialog runs through the application dispatcher, so this method can also be
            // called off the UI thread. A cancelled dialog gives null, and the method then returns
            // false without writing.
            string fileName = Application.Current.Dispatcher.Invoke(() =>
            {
                SaveFileDialog dialog = new SaveFileDialog { FileName = name, DefaultExt = ".xlsx", Filter = "(.xlsx)|*.xlsx" };
                return dialog.ShowDialog() == true ? dialog.FileName : null;
            });
            if (fileName == null)
            {
                return false;
            }
            // Columns are renamed on a copy, so the caller's table keeps its own names. A column
            // with no head entry keeps its name, and when entries repeat the first match wins.
            DataTable sheet = table.Copy();
            foreach (DataColumn column in sheet.Columns)
            {
                string[] caption = head.FirstOrDefault(h => h[0] == column.ColumnName);
                if (caption != null)
                {
                    column.ColumnName = caption[1];
                }
            }
            MiniExcel.SaveAs(fileName, sheet, overwriteFile: true);
            return true;
        }
    }
}
