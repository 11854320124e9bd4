/*
 * Holds a parsed formula: its source text, the Roslyn expression syntax tree it was parsed into,
 * and the list of parameter names it reads. Callers set that list after construction.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;

namespace RulesEngine
{
    /// <summary>
    /// 解析后的公式
    /// </summary>
    public class Expression
    {
        public Expression(string formula, ExpressionSyntax tree)
        {
            Formula = formula;
            this.tree = tree;
        }

        /// <summary>
        /// 公式文本
        /// </summary>
        public string Formula { get; }

        /// <summary>
        /// 语法树
        /// </summary>
        public readonly ExpressionSyntax tree;

        /// <summary>
        /// 公式读取的参数
        /// </summary>
        public List<string> Variables { get; set; }
    }
}
