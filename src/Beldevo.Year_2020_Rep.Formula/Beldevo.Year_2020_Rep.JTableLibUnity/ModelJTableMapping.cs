/*
 * Data shapes for a report table's mapping: a table name plus items, each tying a database column
 * to an optional cell position and a read/write option.
 */
using System.Collections.Generic;

namespace Beldevo.Year_2020_Rep.JTableLibUnity.Model
{
    /// <summary>
    /// 报表与数据库表的映射
    /// </summary>
    public class ModelJTableMapping
    {
        public string DataTableName { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new mapping has non-null Items unless they are set to
        /// null.
        /// </summary>
        public List<ModelJTableMappingItem> Items { get; set; } = new List<ModelJTableMappingItem>();
    }

    /// <summary>
    /// 单元格与数据库列的映射
    /// </summary>
    public class ModelJTableMappingItem
    {
        /// <summary>
        /// OrgPosition holds the row, then the column, which is how MappingCellHelper reads it.
        /// </summary>
        public string DataColumnName { get; set; }

        /// <summary>
        /// 单元格在表上的行和列，代码列（lsgxdm、dqdm）没有
        /// </summary>
        public int[] OrgPosition { get; set; }

        public ReadWriteOptions DataOption { get; set; }
    }

    /// <summary>
    /// 读写选项
    /// </summary>
    public enum ReadWriteOptions
    {
        Read,
        Write
    }
}
