/*
 * Reads every .xml file in a folder as a ModelJTableMapping, sorted by full path with the default
 * string comparer, and returns them in that order.
 */
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Beldevo.Year_2020_Rep.JTableLib.Common
{
    /// <summary>
    /// 报表配置读取
    /// </summary>
    public static class ReporterConfigratrue
    {
        /// <summary>
        /// 按文件名顺序读取目录下所有映射
        /// </summary>
        public static List<ModelJTableMapping> ReadAllMapping(string folder)
        {
            // One serializer is reused for all files. A file that does not deserialize makes
            // Deserialize throw, which ends the whole read.
            XmlSerializer serializer = new XmlSerializer(typeof(ModelJTableMapping));
            List<ModelJTableMapping> mappings = new List<ModelJTableMapping>();
            foreach (string file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f))
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    mappings.Add((ModelJTableMapping)serializer.Deserialize(stream));
                }
            }
            // The order matters to callers such as CellNameToMapping, where the first matching
            // table wins.
            return mappings;
        }
    }
}
