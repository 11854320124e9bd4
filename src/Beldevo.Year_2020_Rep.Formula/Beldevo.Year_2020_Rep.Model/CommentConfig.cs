namespace Beldevo.Year_2020_Rep.Model
{
    /// <summary>
    /// 公共配置
    /// </summary>
    public static class CommentConfig
    {
        /// <summary>
        /// 系统公式是否允许编辑（由宿主程序设置）
        /// </summary>
        public static bool SystemFormulaCanEdite { get; set; }
    }

    /// <summary>
    /// 公式的特殊处理（Extend）
    /// </summary>
    public enum CommentSpecialFormula
    {
    }
}
