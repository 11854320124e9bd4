/*
 * Turns a sequence into a DataTable with one string column per named property, in the given order,
 * and one row per item, converting each value with Convert.ToString.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Beldevo.Year_2020_Rep.JTableLib
{
    /// <summary>
    /// 集合转换为 DataTable
    /// </summary>
    public static class DataTableIListConverter
    {
        /// <summary>
        /// 每个给定属性一列（按给定顺序，文本），每个条目一行
        /// </summary>
        public static DataTable ToDataTable<T>(IEnumerable<T> list, string[] propertyNames)
        {
            DataTable table = new DataTable();
            var properties = new System.Reflection.PropertyInfo[propertyNames.Length];
            for (int i = 0; i < propertyNames.Length; i++)
            {
                // Properties are looked up on the declared type T, so a property that exists only
                // on an item's runtime subtype is not found.
                properties[i] = typeof(T).GetProperty(propertyNames[i]);
                table.Columns.Add(propertyNames[i]);
            }
            foreach (T item in list)
            {
                DataRow row = table.NewRow();
                for (int i = 0; i < properties.Length; i++)
                {
                    // Convert.ToString turns null into an empty string, so null property values
                    // become "" rather than DBNull.
                    row[i] = Convert.ToString(properties[i].GetValue(item, null));
                }
                table.Rows.Add(row);
            }
            return table;
        }
    }
}
