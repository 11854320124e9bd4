/*
 * Builds lowercase cell names from a mapping and item, and parses such a name back into a new
 * mapping narrowed to the matching items. A name is the table name, row and column joined by
 * underscores, with all standing for a whole row or column. When only one part follows the table
 * name, that part names a code column by its column name. CellNameToMapping reports failure
 * through msg and signals the whole-row or whole-column case through order.
 */
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using System.Collections.Generic;
using System.Linq;

namespace Beldevo.Year_2020_Rep.FormulaService
{
    /// <summary>
    /// 单元格名称：{表}_{行}_{列}，整列 {表}_all_{列}，整行 {表}_{行}_all，代码列 {表}_{列名}
    /// </summary>
    public static class MappingCellHelper
    {
        private const string All = "all";

        /// <summary>
        /// Example: table J1 with OrgPosition {3, 5} gives "j1_3_5". Index 0 is read as the row and
        /// index 1 as the column.
        /// </summary>
        public static string GetCellName(ModelJTableMapping mapping, ModelJTableMappingItem item)
        {
            return string.Format("{0}_{1}_{2}", mapping.DataTableName, item.OrgPosition[0], item.OrgPosition[1]).ToLower();
        }

        /// <summary>
        /// Keeps the item's column and puts all in place of the row, e.g. "j1_all_5".
        /// </summary>
        public static string GetCellColumnNameWithAll(ModelJTableMapping mapping, ModelJTableMappingItem item)
        {
            return string.Format("{0}_{1}_{2}", mapping.DataTableName, All, item.OrgPosition[1]).ToLower();
        }

        /// <summary>
        /// Keeps the item's row and puts all in place of the column, e.g. "j1_3_all".
        /// </summary>
        public static string GetCellRowNameWithAll(ModelJTableMapping mapping, ModelJTableMappingItem item)
        {
            return string.Format("{0}_{1}_{2}", mapping.DataTableName, item.OrgPosition[0], All).ToLower();
        }

        /// <summary>
        /// 单元格名称对应的映射（只含名称所指的条目）
        /// </summary>
        /// <param name="order">整列时为 0（条目的行），整行时为 1（条目的列）</param>
        public static ModelJTableMapping CellNameToMapping(IEnumerable<ModelJTableMapping> mappings, string name, ref string msg, ref int order)
        {
            // Matching ignores case. The first mapping whose lowercase name plus an underscore
            // starts the name wins, so mapping order decides between tables such as "j1" and
            // "j1_a".
            name = name.Trim().ToLower();
            ModelJTableMapping mapping = mappings.FirstOrDefault(m => name.StartsWith(m.DataTableName.ToLower() + "_"));
            if (mapping == null)
            {
                msg = string.Format("找不到表格：{0}", name);
                return null;
            }
            // The part after the table name and its underscore: "j1_3_5" gives "3_5", and
            // "j1_dqdm" gives "dqdm".
            string cell = name.Substring(mapping.DataTableName.Length + 1);
            string[] parts = cell.Split('_');
            List<ModelJTableMappingItem> items;
            if (parts.Length == 1)
            {
                // A single part means a code column, matched only against items without a position
                // whose lowercase column name equals it.
                items = mapping.Items.Where(i => (i.OrgPosition == null || i.OrgPosition.Length == 0) && i.DataColumnName.ToLower() == cell).ToList();
            }
            else
            {
                var cells = mapping.Items.Where(i => i.OrgPosition != null && i.OrgPosition.Length > 1);
                // "all_5" sets order 0 and takes every positioned item in column 5, while "3_all"
                // sets order 1 and takes every item in row 3. A single cell leaves order
                // unchanged.
                if (parts[0] == All)
                {
                    order = 0;
                    items = cells.Where(i => i.OrgPosition[1].ToString() == parts[1]).ToList();
                }
                else if (parts[1] == All)
                {
                    order = 1;
                    items = cells.Where(i => i.OrgPosition[0].ToString() == parts[0]).ToList();
                }
                else
                {
                    items = cells.Where(i => i.OrgPosition[0].ToString() == parts[0] && i.OrgPosition[1].ToString() == parts[1]).ToList();
                }
            }
            // Three or more parts are rejected even though items were already chosen from the
            // first two. An empty match also fails, with msg set and null returned.
            if (parts.Length > 2 || items.Count == 0)
            {
                msg = string.Format("找不到单元格：{0}", name);
                return null;
            }
            // The result is a new mapping that holds the table name and only the matched items;
            // those items are the original objects.
            return new ModelJTableMapping { DataTableName = mapping.DataTableName, Items = items };
        }
    }
}
