/*
 * Turns formula expressions into C# with Roslyn, compiles them and runs them. CheckFormula first
 * parses a formula, checks its variables against the known parameters and compile-tests it.
 * GetCSFromExpression then emits a class whose Run method reads each variable from a string
 * dictionary and returns the formula's value. GetRunMethod compiles that source once per distinct
 * text and caches the Run method in a static dictionary shared by all instances, and RunCSFormula
 * invokes it. CompileAllFormulaToDll builds every formula and intermediate result into one
 * Formula.dll, and NeedCompile compares that file's time with the local formula file.
 */
using Beldevo.Model;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Emit;
using RulesEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Beldevo.Year_2020_Rep.Formula.Service
{
    /// <summary>
    /// 公式引擎：用 Roslyn 检查、生成、编译和运行公式
    /// </summary>
    public class JTableFormulaManager : JTableFormulaManagerBase
    {
        /// <summary>
        /// 已编译的公式：代码 → 运行方法
        /// </summary>
        private static readonly Dictionary<string, MethodInfo> CompiledFormulas = new Dictionary<string, MethodInfo>();

        /// <summary>
        /// 所有公式编译生成的程序集
        /// </summary>
        public string DllFile
        {
            // The path is recomputed from the data folder on each access, so it follows a change
            // of context folder.
            get { return Path.Combine(JTableContext.Instance.DataFolder, "Formula.dll"); }
        }

        /// <summary>
        /// 检查公式：语法、参数，再用虚拟参数穿插生成并编译
        /// </summary>
        public override Expression CheckFormula(string formula, out string msg, Dictionary<string, string> parDic)
        {
            msg = null;
            // A null formula is parsed as an empty string.
            ExpressionSyntax tree = SyntaxFactory.ParseExpression(formula ?? "");
            // Only the first error diagnostic is reported to the caller.
            Diagnostic error = tree.GetDiagnostics().FirstOrDefault(d => d.Severity == DiagnosticSeverity.Error);
            if (error != null)
            {
                msg = "公式语法错误：" + error.GetMessage();
                return null;
            }
            Expression expression = new Expression(formula, tree) { Variables = ComputeExpression.GetVariables(tree) };
            // Every variable must be a key in parDic; the first one that is not is reported.
            string unknown = expression.Variables.FirstOrDefault(v => !parDic.ContainsKey(v));
            if (unknown != null)
            {
                msg = "找不到参数：" + unknown;
                return null;
            }
            // The rewritten expression becomes the body of a throwaway Run method, so compiling it
            // catches type errors that parsing alone does not.
            string source = string.Format("using RulesEngine;\npublic static class FormulaCheckClass\n{{\n    public static object Run()\n    {{\n        return {0};\n    }}\n}}\n", FormulaCheck.Rewrite(tree, parDic));
            // The output stream is discarded; the check assembly is never loaded.
            EmitResult result = Compile("FormulaCheck", new[] { CSharpSyntaxTree.ParseText(source) }, new MemoryStream());
            if (!result.Success)
            {
                msg = "公式编译错误：" + Errors(result.Diagnostics);
                return null;
            }
            return expression;
        }

        /// <summary>
        /// 公式的C#代码：一个类，静态方法 Run 读取参数值并返回公式的值
        /// </summary>
        public override string GetCSFromExpression(Expression expression, ModelFormulaItem item)
        {
            StringBuilder source = new StringBuilder("using System.Collections.Generic;\nusing RulesEngine;\n");
            // The class name comes from the formula ID, for example FormulaID "A01" gives
            // Formula_A01, which GetRunMethod later looks up by the same name.
            source.AppendFormat("public static class {0}\n{{\n    public static object Run(Dictionary<string, string> values)\n    {{\n", ClassName(item));
            // Stored variables are used when present; otherwise they are recomputed from the
            // syntax tree.
            foreach (string variable in expression.Variables ?? ComputeExpression.GetVariables(expression.tree))
            {
                ModelParamMapColumn param = item.ModelParamMapColumnList.FirstOrDefault(p => p.ParamName == variable);
                // Only parameters mapped as 匹配条件 become strings; unmapped variables are treated as
                // numbers. For example, an unmapped x yields "decimal x =
                // FormulaFunction.Number(values, "x");".
                bool text = param != null && param.ParamType == (int)ParamType.匹配条件;
                source.AppendFormat("        {0} {1} = FormulaFunction.{2}(values, \"{1}\");\n", text ? "string" : "decimal", variable, text ? "Text" : "Number");
            }
            // The tree is rewritten with a null parameter dictionary, whereas CheckFormula passes
            // parDic.
            source.AppendFormat("        return {0};\n    }}\n}}\n", FormulaCheck.Rewrite(expression.tree, null));
            return source.ToString();
        }

        /// <summary>
        /// 编译公式，失败时抛出编译信息
        /// </summary>
        public override void CompileFormula(Expression expression, ModelFormulaItem item)
        {
            // The call is made only for its effect: it compiles and caches the method, or throws
            // with the compiler messages.
            GetRunMethod(expression, item);
        }

        /// <summary>
        /// 运行公式：通过返回 ""，不通过返回 {公式编号, 出错信息}，其他值原样返回
        /// </summary>
        public override object RunCSFormula(Expression expression, Dictionary<string, string> paramDic, ModelFormulaItem item)
        {
            object result;
            try
            {
                // Run is static, so it is invoked with a null target.
                result = GetRunMethod(expression, item).Invoke(null, new object[] { paramDic });
            }
            catch (TargetInvocationException ex)
            {
                // The exception is unwrapped so callers see the exception thrown inside Run, such
                // as a missing-parameter error from FormulaFunction.Text.
                throw ex.InnerException;
            }
            if (result is bool)
            {
                return (bool)result ? (object)"" : new[] { item.FormulaID, item.ErrorInfo };
            }
            // A non-bool result, such as the decimal of an intermediate result, is passed back
            // unchanged.
            return result;
        }

        /// <summary>
        /// 重新检查所有公式和中间结果，并编译为 Formula.dll
        /// </summary>
        public override bool CompileAllFormulaToDll(ref string msg, Dictionary<string, string> parDic)
        {
            StringBuilder errors = new StringBuilder();
            Dictionary<SyntaxTree, ModelFormulaItem> trees = new Dictionary<SyntaxTree, ModelFormulaItem>();
            // Each formula is followed by its own intermediate results, so all of them are checked
            // and compiled together.
            foreach (ModelFormulaItem formula in ModelFormulaItemCollection.SelectMany(f => new[] { f }.Concat(f.IntermediateResultsList)))
            {
                string reason;
                Expression expression = CheckFormula(formula.Formula, out reason, parDic);
                if (expression == null)
                {
                    errors.AppendFormat("公式{0}：{1}\n", formula.FormulaID, reason);
                    // A formula that fails the check is left out of the build, but checking
                    // continues, so one call reports both check and compile errors.
                    continue;
                }
                trees.Add(CSharpSyntaxTree.ParseText(GetCSFromExpression(expression, formula)), formula);
            }
            MemoryStream dll = new MemoryStream();
            // All classes share one compilation, so two items with the same FormulaID generate the
            // same class name and the compiler rejects it.
            EmitResult result = Compile("Formula", trees.Keys, dll);
            // Errors are grouped by source tree, so each message is reported under the formula
            // that produced it.
            foreach (var group in result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error).GroupBy(d => d.Location.SourceTree))
            {
                errors.AppendFormat("公式{0}：{1}\n", trees[group.Key].FormulaID, Errors(group));
            }
            msg = errors.ToString();
            // If there is any error from either stage, nothing is written and an existing
            // Formula.dll is left untouched.
            if (msg.Length > 0)
            {
                return false;
            }
            File.WriteAllBytes(DllFile, dll.ToArray());
            return true;
        }

        /// <summary>
        /// Formula.dll 不存在或比本地公式文件旧
        /// </summary>
        public override bool NeedCompile()
        {
            string localFile = JTableFormulaQueue.Instance.LocalFile;
            // If the local formula file is missing, only the DLL's existence matters; both times
            // are compared in UTC.
            return !File.Exists(DllFile) || (File.Exists(localFile) && File.GetLastWriteTimeUtc(DllFile) < File.GetLastWriteTimeUtc(localFile));
        }

        private MethodInfo GetRunMethod(Expression expression, ModelFormulaItem item)
        {
            // The cache key is the full generated source, so a changed formula or parameter type
            // compiles a new assembly, while identical source reuses the cached method.
            string source = GetCSFromExpression(expression, item);
            // Lookup, compilation and insertion all happen inside the lock, so concurrent callers
            // with the same source compile it only once.
            lock (CompiledFormulas)
            {
                MethodInfo run;
                if (!CompiledFormulas.TryGetValue(source, out run))
                {
                    MemoryStream dll = new MemoryStream();
                    EmitResult result = Compile(ClassName(item), new[] { CSharpSyntaxTree.ParseText(source) }, dll);
                    if (!result.Success)
                    {
                        throw new Exception("公式编译错误：" + Errors(result.Diagnostics));
                    }
                    // The assembly is loaded from bytes and the Run method is found through the
                    // class name that GetCSFromExpression used.
                    run = Assembly.Load(dll.ToArray()).GetType(ClassName(item)).GetMethod("Run");
                    CompiledFormulas.Add(source, run);
                }
                return run;
            }
        }

        private static string ClassName(ModelFormulaItem item)
        {
            return "Formula_" + item.FormulaID;
        }

        /// <summary>
        /// 以程序域中已加载的程序集为引用编译
        /// </summary>
        private static EmitResult Compile(string assemblyName, IEnumerable<SyntaxTree> trees, Stream output)
        {
            // Generated code can reference only assemblies already loaded from a file; assemblies
            // loaded from bytes, such as earlier formula assemblies, have no Location and are
            // skipped.
            var references = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
                .Select(a => MetadataReference.CreateFromFile(a.Location));
            return CSharpCompilation.Create(assemblyName, trees, references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary)).Emit(output);
        }

        private static string Errors(IEnumerable<Diagnostic> diagnostics)
        {
            // Warnings are dropped, and error messages are joined with a full-width semicolon.
            return string.Join("；", diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error).Select(d => d.GetMessage()));
        }
    }
}
