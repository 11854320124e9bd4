/*
 * Process-wide report context holding the year and the data folder from which the database file
 * path and the mapping folder path are built.
 */
using System;
using System.IO;

namespace Beldevo.Year_2020_Rep.JTableLibUnity
{
    /// <summary>
    /// 报表上下文
    /// </summary>
    public class JTableContext
    {
        public static JTableContext Instance { get; } = new JTableContext();

        public int Year { get; } = 2020;

        /// <summary>
        /// 模块保存文件的目录，默认为程序目录
        /// </summary>
        public string DataFolder { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// 表格映射目录
        /// </summary>
        public string JTableXMLFolder()
        {
            // Built on each call, so it follows later changes to DataFolder.
            return Path.Combine(DataFolder, "JTableXML");
        }
    }
}
