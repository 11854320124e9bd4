using System.Collections.Generic;

namespace Beldevo.Model
{
    /// <summary>
    /// 公式参数与数据库列的映射
    /// </summary>
    public class ModelParamMapColumn
    {
        public string Id { get; set; }

        public string ParamName { get; set; }

        public string DbTableName { get; set; }

        public string DbColumnName { get; set; }

        /// <summary>
        /// 参数类型，见 ParamType 枚举
        /// </summary>
        public int ParamType { get; set; }

        /// <summary>
        /// 整行整列参数的各位置列
        /// </summary>
        public List<ModelParamMapColumn> DbColumnNameList { get; set; }
    }

    /// <summary>
    /// 参数类型
    /// </summary>
    public enum ParamType
    {
        变量 = 1,
        匹配条件 = 2,
        公式参数 = 3
    }
}
