/*
 * Gives each test a fresh temporary folder holding copies of the JTableXML mappings shipped with
 * the tests, points the shared JTableContext at it, and resets the global flag and user. The
 * assembly attribute turns off parallel runs, because every test shares these singletons.
 */
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.Formula.View;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.Model;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Beldevo.Year_2020_Rep.Formula.Tests
{
    /// <summary>
    /// 每个测试自己的临时目录（含发布的表格映射），作为报表上下文目录
    /// </summary>
    internal static class TestFolder
    {
        public static string Create()
        {
            // The GUID in the name keeps the folders of separate tests from clashing.
            string folder = Path.Combine(Path.GetTempPath(), "formula-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "JTableXML"));
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "JTableXML")))
            {
                File.Copy(file, Path.Combine(folder, "JTableXML", Path.GetFileName(file)));
            }
            // This is set after the copies are made, so the context never points at a folder
            // without its mappings.
            JTableContext.Instance.DataFolder = folder;
            CommentConfig.SystemFormulaCanEdite = false;
            UserContext.Instance = null;
            return folder;
        }

        /// <summary>
        /// 如 UcFormulaEdit 一样创建编辑器视图模型
        /// </summary>
        public static FormulaEditViewModel NewEditor()
        {
            Create();
            return new FormulaEditViewModel { Mappings = new SelectCellViewModel().Mappings };
        }
    }
}
