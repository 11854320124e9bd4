/*
 * Formula item model whose properties raise change notifications and which copies, compares and
 * transfers values through XML serialization round-trips. InitialData makes sure the three
 * collections are non-null, both after construction and after a clone is deserialized.
 * DeepCloneWithCollection writes the item to XML and reads it back. IsSameValue compares the XML
 * of two such clones, and CopyDataFromObject copies each writable, non-XmlIgnore property from a
 * clone. Check and CanRun carry XmlIgnore, so they are never cloned, compared or copied.
 */
using Beldevo.Year_2020_Rep.Formula.View.ViewModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Beldevo.Model
{
    /// <summary>
    /// 校验公式条目
    /// </summary>
    public class ModelFormulaItem : ModelBase
    {
        /// <summary>
        /// One serializer is shared by all instances, for both ToXml and DeepCloneWithCollection.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ModelFormulaItem));

        /// <summary>
        /// String fields start as empty strings rather than null.
        /// </summary>
        private string _FormulaID = "";
        private string _ModelFormulaItemStrID = "";
        private string _Formula = "";
        private string _ErrorInfo = "";
        private string _JBDM = "";
        private string _DbTableName = "";
        private string _Extend = "";
        private string _FormulaRun = "";
        private int _SFZDY;
        private int _FType;
        private int _RunType;
        private bool _Check;
        private bool _CanRun;
        /// <summary>
        /// The three collection fields stay null until InitialData runs.
        /// </summary>
        private List<string> _DbTableNames;
        private List<ModelParamMapColumn> _ModelParamMapColumnList;
        private ObservableCollection<ModelFormulaItem> _IntermediateResultsList;

        /// <summary>
        /// XmlSerializer also uses this constructor when deserializing, so clones start with
        /// collections too.
        /// </summary>
        public ModelFormulaItem()
        {
            InitialData();
        }

        /// <param name="sfzdy">1 系统公式，2 自定义公式</param>
        /// <param name="fType">1 强制，2 提示</param>
        /// <param name="runType">1 单元格，2 整行整列，3 特殊处理</param>
        public ModelFormulaItem(int sfzdy, int fType, int runType) : this()
        {
            SFZDY = sfzdy;
            FType = fType;
            RunType = runType;
        }

        /// <summary>
        /// 公式编号
        /// </summary>
        public string FormulaID { get { return _FormulaID; } set { Set(ref _FormulaID, value); } }

        /// <summary>
        /// 条目的唯一标识
        /// </summary>
        public string ModelFormulaItemStrID { get { return _ModelFormulaItemStrID; } set { Set(ref _ModelFormulaItemStrID, value); } }

        /// <summary>
        /// 公式
        /// </summary>
        public string Formula { get { return _Formula; } set { Set(ref _Formula, value); } }

        /// <summary>
        /// 出错信息
        /// </summary>
        public string ErrorInfo { get { return _ErrorInfo; } set { Set(ref _ErrorInfo, value); } }

        /// <summary>
        /// 基表代码，以 &amp; 连接
        /// </summary>
        public string JBDM { get { return _JBDM; } set { Set(ref _JBDM, value); } }

        public string DbTableName { get { return _DbTableName; } set { Set(ref _DbTableName, value); } }

        /// <summary>
        /// 特殊处理
        /// </summary>
        public string Extend { get { return _Extend; } set { Set(ref _Extend, value); } }

        /// <summary>
        /// 生成的C#代码
        /// </summary>
        public string FormulaRun { get { return _FormulaRun; } set { Set(ref _FormulaRun, value); } }

        /// <summary>
        /// 1 系统公式，2 自定义公式
        /// </summary>
        public int SFZDY { get { return _SFZDY; } set { Set(ref _SFZDY, value); } }

        /// <summary>
        /// 1 强制，2 提示
        /// </summary>
        public int FType { get { return _FType; } set { Set(ref _FType, value); } }

        /// <summary>
        /// 1 单元格，2 整行整列，3 特殊处理
        /// </summary>
        public int RunType { get { return _RunType; } set { Set(ref _RunType, value); } }

        /// <summary>
        /// 列表中是否勾选
        /// </summary>
        [XmlIgnore]
        public bool Check { get { return _Check; } set { Set(ref _Check, value); } }

        /// <summary>
        /// 是否选择运行
        /// </summary>
        [XmlIgnore]
        public bool CanRun { get { return _CanRun; } set { Set(ref _CanRun, value); } }

        /// <summary>
        /// DbFormulaRunner treats the first entry as the table that supplies units and is read for
        /// parameters that have no table name.
        /// </summary>
        public List<string> DbTableNames { get { return _DbTableNames; } set { Set(ref _DbTableNames, value); } }

        /// <summary>
        /// 参数映射
        /// </summary>
        public List<ModelParamMapColumn> ModelParamMapColumnList { get { return _ModelParamMapColumnList; } set { Set(ref _ModelParamMapColumnList, value); } }

        /// <summary>
        /// 中间结果
        /// </summary>
        public ObservableCollection<ModelFormulaItem> IntermediateResultsList { get { return _IntermediateResultsList; } set { Set(ref _IntermediateResultsList, value); } }

        /// <summary>
        /// 创建缺少的集合
        /// </summary>
        public void InitialData()
        {
            if (DbTableNames == null) DbTableNames = new List<string>();
            if (ModelParamMapColumnList == null) ModelParamMapColumnList = new List<ModelParamMapColumn>();
            // Entries of IntermediateResultsList are themselves formula items and are serialized
            // along with this one.
            if (IntermediateResultsList == null) IntermediateResultsList = new ObservableCollection<ModelFormulaItem>();
        }

        /// <summary>
        /// 深拷贝（包括集合）
        /// </summary>
        public ModelFormulaItem DeepCloneWithCollection()
        {
            // Going through XML produces new objects for every nested collection and intermediate
            // result. InitialData then fills in any collection that is still null after
            // deserialization.
            using (StringReader reader = new StringReader(ToXml()))
            {
                ModelFormulaItem item = (ModelFormulaItem)Serializer.Deserialize(reader);
                item.InitialData();
                return item;
            }
        }

        /// <summary>
        /// 保存的值是否都相同（两者都经过一次序列化往返，空集合与 null 相同）
        /// </summary>
        public bool IsSameValue(ModelFormulaItem other)
        {
            // A null other returns false before anything is cloned.
            return other != null && DeepCloneWithCollection().ToXml() == other.DeepCloneWithCollection().ToXml();
        }

        /// <summary>
        /// 复制另一条目保存的值
        /// </summary>
        public void CopyDataFromObject(ModelFormulaItem other)
        {
            ModelFormulaItem copy = other.DeepCloneWithCollection();
            // Only writable properties without XmlIgnore are assigned, so Check and CanRun keep
            // this item's values, and each assignment raises PropertyChanged. The values come from
            // a fresh clone, so afterwards this item shares no collection instance with other.
            foreach (var property in typeof(ModelFormulaItem).GetProperties().Where(p => p.CanWrite && !p.IsDefined(typeof(XmlIgnoreAttribute), false)))
            {
                property.SetValue(this, property.GetValue(copy, null), null);
            }
        }

        /// <summary>
        /// Serializes this item with the shared serializer; cloning and comparison both build on
        /// it.
        /// </summary>
        private string ToXml()
        {
            using (StringWriter writer = new StringWriter())
            {
                Serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Assigns the field and raises PropertyChanged through ModelBase every time, even when the
        /// value is unchanged. CallerMemberName supplies the name of the calling property.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            RaisePropertyChanged(propertyName);
        }
    }
}
