/*
 * Holds the functions that generated formula code calls by name. The functions cover arithmetic,
 * string, code-comparison and list-membership helpers. Number and Text read a named parameter from
 * the value dictionary, and Number goes through Text, so a missing value is reported before a bad
 * number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RulesEngine
{
    /// <summary>
    /// 公式中可用的函数，生成的代码调用它们
    /// </summary>
    public static class FormulaFunction
    {
        public static decimal ABS(decimal value)
        {
            return Math.Abs(value);
        }

        public static decimal MAX(params decimal[] values)
        {
            // Enumerable.Max throws InvalidOperationException when the array is empty, as in a
            // call like MAX() with no arguments; MIN behaves the same way.
            return values.Max();
        }

        public static decimal MIN(params decimal[] values)
        {
            return values.Min();
        }

        /// <summary>
        /// 截取字符串
        /// </summary>
        public static string SUBS(string text, int start, int length)
        {
            // start is zero-based, and start plus length must not pass the end of text; for
            // example, SUBS("520100", 0, 2) gives "52".
            return text.Substring(start, length);
        }

        /// <summary>
        /// 比较两个代码：小于、等于或大于 0
        /// </summary>
        public static int COMPARE(string a, string b)
        {
            // The comparison uses character codes rather than culture rules, so "A" sorts before
            // "a" and "10" sorts before "9".
            return string.CompareOrdinal(a, b);
        }

        /// <summary>
        /// 是否全部为字母
        /// </summary>
        public static bool ISLETTER(string text)
        {
            // An empty string returns true because All is true for an empty sequence.
            return text.All(char.IsLetter);
        }

        /// <summary>
        /// 地区代码的数值
        /// </summary>
        public static decimal DQDM52TONUMBER(string code)
        {
            // The invariant culture makes "." the decimal point on every machine; text that is not
            // a number throws FormatException.
            return decimal.Parse(code, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 代码是否为所列代码之一
        /// </summary>
        public static bool LIST(string code, params string[] values)
        {
            // The match is exact and case-sensitive.
            return values.Contains(code);
        }

        /// <summary>
        /// 读取数值参数
        /// </summary>
        public static decimal Number(Dictionary<string, string> values, string name)
        {
            decimal number;
            // NumberStyles.Number allows a sign, "." and thousands separators, so "1,234.5" gives
            // 1234.5; "1.2e3" is rejected.
            if (!decimal.TryParse(Text(values, name), NumberStyles.Number, CultureInfo.InvariantCulture, out number))
            {
                // Indexing values[name] cannot fail here, because Text has already confirmed that
                // the key exists.
                throw new Exception(string.Format("参数{0}的值不是数字：{1}", name, values[name]));
            }
            return number;
        }

        /// <summary>
        /// 读取文本参数
        /// </summary>
        public static string Text(Dictionary<string, string> values, string name)
        {
            string value;
            // A key that is present but holds null counts as missing.
            if (!values.TryGetValue(name, out value) || value == null)
            {
                throw new Exception(string.Format("缺少参数{0}的值", name));
            }
            return value;
        }
    }
}
