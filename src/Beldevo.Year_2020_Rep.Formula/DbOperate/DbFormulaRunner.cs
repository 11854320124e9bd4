/*
 * Counts the reporting units that fail a formula, evaluating it against rows of the report SQLite
 * database. The formula text is parsed once with Roslyn and table rows are grouped by lsgxdm. For
 * each unit, the parameter values for each position are passed to
 * JTableFormulaManager.RunCSFormula, and a non-empty result marks the unit as not passed.
 */
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Configuration.DbOperate;
using Beldevo.Year_2020_Rep.Formula.Service;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using RulesEngine;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Beldevo.Year_2020_Rep.Formula.DbOperate
{
    /// <summary>
    /// 在报表数据库上运行公式
    /// </summary>
    public class DbFormulaRunner
    {
        /// <summary>
        /// 报表数据库
        /// </summary>
        public SqliteHelper SqliteHelper { get; set; } = new SqliteHelper();

        /// <summary>
        /// 公式服务
        /// </summary>
        public JTableFormulaManagerBase JTableFormulaManager { get; set; } = new JTableFormulaManager();

        /// <summary>
        /// 未通过公式的填报单位数：公式各表中 lsgxdm 相同的行为一个单位（各表都有行的单位才校验），
        /// 整行整列参数逐个位置运行，任一位置未通过即该单位未通过
        /// </summary>
        public int GetNotPassCount(ModelFormulaItem formula)
        {
            // Parsed once per call. The variable list comes from ComputeExpression and leaves out
            // names used as function calls.
            ExpressionSyntax tree = SyntaxFactory.ParseExpression(formula.Formula);
            Expression expression = new Expression(formula.Formula, tree) { Variables = ComputeExpression.GetVariables(tree) };
            // The first table drives the loop: only its lsgxdm values are visited, and parameters
            // without a table name are read from its row.
            string firstTable = formula.DbTableNames[0];
            // Each table is loaded whole and grouped by its lsgxdm text, with a null code grouped
            // under "". A unit with several rows in one table uses only the first of them.
            Dictionary<string, ILookup<string, DataRow>> tables = formula.DbTableNames.ToDictionary(t => t, t => SqliteHelper.GetTable(t).Rows.Cast<DataRow>().ToLookup(r => Convert.ToString(r[FormulaCommentString.Sourcelsgxdm])));
            List<ModelParamMapColumn> allParams = formula.ModelParamMapColumnList.Where(p => p.DbColumnNameList != null && p.DbColumnNameList.Count > 0).ToList();
            // The shortest DbColumnNameList sets the number of positions: lists of 12 and 10
            // entries give 10 runs, and with no such parameter there is a single run.
            int positions = allParams.Count > 0 ? allParams.Min(p => p.DbColumnNameList.Count) : 1;
            int count = 0;
            foreach (IGrouping<string, DataRow> unitRows in tables[firstTable])
            {
                Dictionary<string, DataRow> unit = tables.ToDictionary(t => t.Key, t => t.Value[unitRows.Key].FirstOrDefault());
                // ILookup returns an empty group for a missing key, so a table with no row for the
                // unit yields null. Such units are skipped and never counted.
                if (unit.Values.Contains(null))
                {
                    continue;
                }
                bool notPass = false;
                // The loop stops at the first failing position, since one failure settles the
                // unit.
                for (int i = 0; i < positions && !notPass; i++)
                {
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    foreach (ModelParamMapColumn param in formula.ModelParamMapColumnList)
                    {
                        // Whole-row or whole-column parameters use their i-th position column,
                        // while other parameters use their own mapping on every run.
                        ModelParamMapColumn column = allParams.Contains(param) ? param.DbColumnNameList[i] : param;
                        values[param.ParamName] = GetValue(unit, firstTable, column, param.ParamType);
                    }
                    // An empty string from RunCSFormula means passed; anything else, including
                    // null, counts as not passed.
                    notPass = !"".Equals(JTableFormulaManager.RunCSFormula(expression, values, formula));
                }
                if (notPass)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// 参数在单位中的值：单元格取其表和列，单独的 lsgxdm、dqdm 取单位的；
        /// 空值的单元格为 0，代码为 ""
        /// </summary>
        private static string GetValue(Dictionary<string, DataRow> unit, string firstTable, ModelParamMapColumn column, int paramType)
        {
            // A column without a table name is a unit code, read from the first table's row by the
            // parameter name itself. Otherwise the named table and column are read.
            object value = string.IsNullOrEmpty(column.DbTableName) ? unit[firstTable][column.ParamName] : unit[column.DbTableName][column.DbColumnName];
            if (value is DBNull)
            {
                // A null matching condition becomes an empty string, and any other null parameter
                // becomes 0.
                return paramType == (int)ParamType.匹配条件 ? "" : "0";
            }
            // GetTable fills cells only with strings or DBNull, so the cast holds for its rows.
            return (string)value;
        }
    }
}
