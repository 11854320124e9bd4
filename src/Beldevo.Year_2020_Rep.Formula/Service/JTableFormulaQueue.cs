/*
 * Keeps the shared list of formulas stored as Formula.xml in the context data folder. The list is
 * read lazily with XmlSerializer on first access and read again whenever the data folder path
 * changes. Save writes the current in-memory collection back to that file.
 */
using Beldevo.Model;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

namespace Beldevo.Year_2020_Rep.Formula.Service
{
    /// <summary>
    /// 本地公式队列（报表上下文目录中的 Formula.xml）
    /// </summary>
    public class JTableFormulaQueue
    {
        /// <summary>
        /// A single serializer for List&lt;ModelFormulaItem&gt; is built once and shared by reads
        /// and writes.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<ModelFormulaItem>));

        private ObservableCollection<ModelFormulaItem> _ModelFormulaItemCollection;

        /// <summary>
        /// This is the path of the last load; it is null at first, so the first access always
        /// reads.
        /// </summary>
        private string LoadedFile;

        public static JTableFormulaQueue Instance { get; } = new JTableFormulaQueue();

        /// <summary>
        /// 本地公式文件
        /// </summary>
        public string LocalFile
        {
            get { return Path.Combine(JTableContext.Instance.DataFolder, "Formula.xml"); }
        }

        /// <summary>
        /// 公式集合，上下文目录改变时重新读取
        /// </summary>
        public ObservableCollection<ModelFormulaItem> ModelFormulaItemCollection
        {
            get
            {
                // Only a change of path triggers a reload; edits to the file at the same path are
                // not reread, and in-memory changes are kept.
                if (LoadedFile != LocalFile)
                {
                    LoadedFile = LocalFile;
                    // A missing file yields an empty collection rather than an error.
                    _ModelFormulaItemCollection = new ObservableCollection<ModelFormulaItem>(File.Exists(LoadedFile) ? ReadFile(LoadedFile) : new List<ModelFormulaItem>());
                }
                return _ModelFormulaItemCollection;
            }
        }

        /// <summary>
        /// 保存到本地公式文件
        /// </summary>
        public void Save()
        {
            // Reading the property first may load the collection if the folder has changed since
            // the last access.
            WriteFile(LocalFile, ModelFormulaItemCollection);
        }

        /// <summary>
        /// 读取公式文件
        /// </summary>
        public static List<ModelFormulaItem> ReadFile(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                List<ModelFormulaItem> items = (List<ModelFormulaItem>)Serializer.Deserialize(stream);
                foreach (ModelFormulaItem item in items)
                {
                    // Each item gets InitialData called after deserialization and before it is
                    // returned.
                    item.InitialData();
                }
                return items;
            }
        }

        /// <summary>
        /// 写入公式文件
        /// </summary>
        public static void WriteFile(string file, IEnumerable<ModelFormulaItem> items)
        {
            // File.Create replaces any existing file.
            using (FileStream stream = File.Create(file))
            {
                // The items are copied into a List because the serializer was built for that exact
                // type.
                Serializer.Serialize(stream, new List<ModelFormulaItem>(items));
            }
        }
    }
}
