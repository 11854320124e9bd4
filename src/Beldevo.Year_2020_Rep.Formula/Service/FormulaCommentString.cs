namespace Beldevo.Year_2020_Rep.Formula.Service
{
    /// <summary>
    /// 公式中的常用字符串
    /// </summary>
    public static class FormulaCommentString
    {
        /// <summary>
        /// 单元格名称的开头
        /// </summary>
        public const string J = "j";

        /// <summary>
        /// 整行或整列
        /// </summary>
        public const string All = "all";

        /// <summary>
        /// 隶属关系代码
        /// </summary>
        public const string Sourcelsgxdm = "lsgxdm";

        /// <summary>
        /// 地区代码
        /// </summary>
        public const string Sourcedqdm = "dqdm";

        /// <summary>
        /// 基表代码的连接符
        /// </summary>
        public const char DbTableNameJionStr = '&';

        /// <summary>
        /// 公式中可直接使用的代码
        /// </summary>
        public static readonly string[] ExpressionDmStr = { Sourcelsgxdm, Sourcedqdm };
    }
}
