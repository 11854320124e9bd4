/*
 * Roslyn helpers for formula expressions. GetVariables lists the identifiers a formula reads.
 * FormulaCheck rewrites a parsed formula into C# by mapping function names to FormulaFunction
 * members, adding an m suffix to decimal literals and, when values are given, substituting
 * parameters. The function map is static, process-wide state set by SetParameters and used by
 * every later Rewrite.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using System.Linq;

namespace RulesEngine
{
    /// <summary>
    /// 公式的参数
    /// </summary>
    public static class ComputeExpression
    {
        /// <summary>
        /// 公式读取的名称（不含作为函数调用的名称）
        /// </summary>
        public static List<string> GetVariables(ExpressionSyntax tree)
        {
            // Each distinct identifier appears once, in order of first appearance, unless it is
            // itself the callee of a call: "abs(a) + a * b" gives a and b.
            return tree.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>()
                .Where(id => !FormulaCheck.IsFunctionName(id))
                .Select(id => id.Identifier.ValueText).Distinct().ToList();
        }
    }

    /// <summary>
    /// 公式函数名称的映射，检查和生成代码时使用
    /// </summary>
    public static class FormulaCheck
    {
        private static Dictionary<string, string> Functions = new Dictionary<string, string>();

        /// <summary>
        /// 设置函数名称映射（abs → ABS …，list → LIST）
        /// </summary>
        public static void SetParameters(Dictionary<string, string> functions, Dictionary<string, string> listFunctions)
        {
            // Replaces the whole map. A key present in both dictionaries makes ToDictionary throw.
            Functions = functions.Concat(listFunctions).ToDictionary(p => p.Key, p => p.Value);
        }

        internal static bool IsFunctionName(IdentifierNameSyntax id)
        {
            // True only when the identifier is directly the callee: in "f(x)" it holds for f but
            // not x, and in "a.f(x)" it does not hold for f, whose parent is a member access.
            return id.Parent is InvocationExpressionSyntax invocation && invocation.Expression == id;
        }

        /// <summary>
        /// 替换函数名称、小数常量改为 decimal，values 不为空时参数替换为其值
        /// </summary>
        internal static ExpressionSyntax Rewrite(ExpressionSyntax tree, Dictionary<string, string> values)
        {
            return (ExpressionSyntax)new FormulaRewriter(values).Visit(tree);
        }

        private class FormulaRewriter : CSharpSyntaxRewriter
        {
            private readonly Dictionary<string, string> values;

            public FormulaRewriter(Dictionary<string, string> values)
            {
                this.values = values;
            }

            public override SyntaxNode VisitIdentifierName(IdentifierNameSyntax node)
            {
                string name = node.Identifier.ValueText;
                string text;
                if (IsFunctionName(node))
                {
                    // A known function becomes FormulaFunction plus the mapped name, e.g. abs
                    // becomes FormulaFunction.ABS under the mapping in the summary. An unknown
                    // function keeps its own name.
                    text = Functions.TryGetValue(name, out text) ? typeof(FormulaFunction).Name + "." + text : name;
                }
                else if (values == null || !values.TryGetValue(name, out text))
                {
                    return node;
                }
                // The replacement text is parsed as an expression and takes the original node's
                // trivia, so the surrounding spacing is kept.
                return SyntaxFactory.ParseExpression(text).WithTriviaFrom(node);
            }

            public override SyntaxNode VisitLiteralExpression(LiteralExpressionSyntax node)
            {
                string text = node.Token.Text;
                // Only numeric literals with a period and ending in a digit are changed: "1.5"
                // becomes "1.5m", while "2", "1.5f" and "1.5d" stay as they are.
                if (node.IsKind(SyntaxKind.NumericLiteralExpression) && text.Contains(".") && char.IsDigit(text[text.Length - 1]))
                {
                    return SyntaxFactory.ParseExpression(text + "m").WithTriviaFrom(node);
                }
                return node;
            }
        }
    }
}
