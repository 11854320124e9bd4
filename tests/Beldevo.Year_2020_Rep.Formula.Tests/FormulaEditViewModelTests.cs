/*
 * xUnit tests that drive FormulaEditViewModel the way the editor screen does. Each test runs on a
 * fresh temporary context folder from TestFolder and checks results both on the view model and on
 * the formula file read back from disk. The tests share singletons (JTableContext,
 * JTableFormulaQueue, CommentConfig, UserContext), so any test that changes a global flag or user
 * sets it back before it ends.
 */
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.Formula.View;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Beldevo.Year_2020_Rep.Formula.Tests
{
    public class FormulaEditViewModelTests
    {
        /// <summary>
        /// Sets the ID when one is given, then sets the formula and saves. If the save is refused,
        /// the test fails with the returned message. It returns the same editor so calls can be
        /// chained.
        /// </summary>
        private static FormulaEditViewModel Saved(FormulaEditViewModel editor, string formula, string id = null)
        {
            if (id != null)
            {
                editor.FormulaItem.FormulaID = id;
            }
            editor.FormulaItem.Formula = formula;
            string msg;
            Assert.True(editor.FormulaSave(out msg), msg);
            return editor;
        }

        /// <summary>
        /// 把本地公式文件复制到新的上下文目录，公式队列从文件重新读取
        /// </summary>
        private static JTableFormulaManager Reloaded()
        {
            // The path is read before Create, because afterwards LocalFile names the file in the
            // new folder, which is where the copy goes.
            string saved = JTableFormulaQueue.Instance.LocalFile;
            TestFolder.Create();
            File.Copy(saved, JTableFormulaQueue.Instance.LocalFile);
            return new JTableFormulaManager();
        }

        [Fact]
        public void CheckFormula_AcceptsAGoodFormulaAndNamesWhatIsWrong()
        {
            FormulaEditViewModel editor = TestFolder.NewEditor();
            string msg;

            // A valid mix: cell names of the form j<table>_<row>_<column>, a cell of a second
            // table, and a key field compared with a string.
            editor.FormulaItem.Formula = "j1_1_1 + j1_1_2 >= j2_1_1 && j1_lsgxdm != \"52\"";
            Assert.True(editor.CheckFormula(out msg), msg);

            // Each failing case stops at a different stage. An unknown cell (j1_9_9 is outside the
            // mapping) is named in the message, an unbalanced bracket gives the syntax message,
            // and comparing the string key with a number gives the compile message.
            editor.FormulaItem.Formula = "j1_1_1 > j1_9_9";
            Assert.False(editor.CheckFormula(out msg));
            Assert.Contains("j1_9_9", msg);

            editor.FormulaItem.Formula = "j1_1_1 > (j1_1_2";
            Assert.False(editor.CheckFormula(out msg));
            Assert.Contains("语法", msg);

            editor.FormulaItem.Formula = "j1_lsgxdm > 1";
            Assert.False(editor.CheckFormula(out msg));
            Assert.Contains("编译", msg);

            editor.FormulaItem.Formula = "";
            Assert.False(editor.CheckFormula(out msg));
            Assert.Equal("请输入校验公式！", msg);

            // A copy of j1.xml under another file name is added before the mappings are read, and
            // a key-field formula must still check.
            string folder = TestFolder.Create();
            File.Copy(Path.Combine(folder, "JTableXML", "j1.xml"), Path.Combine(folder, "JTableXML", "j1b.xml"));
            editor = new FormulaEditViewModel { Mappings = new SelectCellViewModel().Mappings };
            editor.FormulaItem.Formula = "j1_lsgxdm != \"52\"";
            Assert.True(editor.CheckFormula(out msg), msg);
        }

        [Fact]
        public void FormulaSave_StoresTheFormulaWithItsCodeAndParameterMap()
        {
            FormulaEditViewModel editor = Saved(TestFolder.NewEditor(), "j1_1_1 + j1_1_2 >= j2_1_1 && j1_lsgxdm != \"52\"");

            // The formula is read back through a new manager over the copied file, so these
            // asserts check what was written to disk.
            ModelFormulaItem stored = Reloaded().FingdById(editor.FormulaItem.FormulaID);
            Assert.Equal(editor.FormulaItem.Formula, stored.Formula);
            Assert.Contains("class Formula_" + stored.FormulaID, stored.FormulaRun);
            // JBDM joins the tables used with the '&' connector. Cell parameters get ParamType 1
            // and a column j<table>_c<row><column> (j1_1_2 gives j1_c12). Key fields get ParamType
            // 2 and the bare key column.
            Assert.Equal("j1&j2", stored.JBDM);
            Assert.Equal(1, stored.RunType);
            Assert.Equal(1, stored.ModelParamMapColumnList.Single(p => p.ParamName == "j1_1_2").ParamType);
            Assert.Equal("j1_c12", stored.ModelParamMapColumnList.Single(p => p.ParamName == "j1_1_2").DbColumnName);
            Assert.Equal(2, stored.ModelParamMapColumnList.Single(p => p.ParamName == "j1_lsgxdm").ParamType);
            Assert.Equal("lsgxdm", stored.ModelParamMapColumnList.Single(p => p.ParamName == "j1_lsgxdm").DbColumnName);

            editor = TestFolder.NewEditor();
            Saved(editor, "j1_all_1 >= 0");
            Assert.Equal(2, editor.FormulaItem.RunType);
            // A whole-column name maps to a single parameter. Its DbColumnNameList holds each
            // position's column in order, here rows 1 and 2 of column 1. Such a formula gets
            // RunType 2.
            Assert.Equal(new[] { "j1_c11", "j1_c21" }, editor.FormulaItem.ModelParamMapColumnList.Single().DbColumnNameList.Select(c => c.DbColumnName));
        }

        [Fact]
        public void FormulaSave_RefusesBadIdsSystemFormulasAndUnknownExtend()
        {
            FormulaEditViewModel editor = TestFolder.NewEditor();
            editor.FormulaItem.Formula = "j1_1_1 > 0";
            string msg;

            // The refusals run in order on one editor: an ID longer than 20 characters, an ID with
            // a non-alphanumeric character, an Extend value outside the allowed set, and finally a
            // formula with SFZDY 1, which saves only while CommentConfig.SystemFormulaCanEdite is
            // true.
            editor.FormulaItem.FormulaID = new string('1', 21);
            Assert.False(editor.FormulaSave(out msg));
            Assert.Equal("系统公式编号允许20字符以内！", msg);

            editor.FormulaItem.FormulaID = "a-1";
            Assert.False(editor.FormulaSave(out msg));
            Assert.Equal("系统公式编号必须是数字或者字母！", msg);

            editor.FormulaItem.FormulaID = "s1";
            editor.FormulaItem.Extend = "unknown";
            Assert.False(editor.FormulaSave(out msg));
            Assert.Equal("特殊处理输入的文字不在给定范围！", msg);

            editor.FormulaItem.Extend = "";
            editor.FormulaItem.SFZDY = 1;
            // The same item is refused once the flag is cleared, so the flag is read at save time,
            // not when the editor was made.
            CommentConfig.SystemFormulaCanEdite = true;
            Assert.True(editor.FormulaSave(out msg), msg);
            CommentConfig.SystemFormulaCanEdite = false;
            Assert.False(editor.FormulaSave(out msg));
            Assert.Equal("系统公式不允许编辑", msg);
        }

        [Fact]
        public void FormulaNewAndReset_GiveTheNextFreeIdAndTheSavedValues()
        {
            FormulaEditViewModel editor = TestFolder.NewEditor();
            // A fresh editor in an empty folder gets ID "1", and a new one after one save gets
            // "2". CanFormulaSave stays false until the text differs from the saved copy, and
            // FormulaReset brings back the saved text.
            Assert.Equal("1", editor.FormulaItem.FormulaID);
            Assert.False(editor.CanFormulaSave());
            Saved(editor, "j1_1_1 > 0");
            Assert.False(editor.CanFormulaSave());

            editor.FormulaItem.Formula = "j1_1_1 > 1";
            Assert.True(editor.CanFormulaSave());
            editor.FormulaReset();
            Assert.Equal("j1_1_1 > 0", editor.FormulaItem.Formula);
            Assert.False(editor.CanFormulaSave());

            editor.FormulaNew();
            Assert.Equal("2", editor.FormulaItem.FormulaID);
            Assert.Equal("", editor.FormulaItem.Formula);

            // With a user set, the region code is put in front of the number: DQDM "5201" plus
            // next number 2 gives "52012". Instance is cleared again afterwards.
            UserContext.Instance = new UserContext { AccountRegionInfo = new AccountRegionInfo { DQDM = "5201" } };
            editor.FormulaNew();
            Assert.Equal("52012", editor.FormulaItem.FormulaID);
            UserContext.Instance = null;
        }

        [Fact]
        public void IntermediateResults_AreAddedUpdatedAndDeleted()
        {
            FormulaEditViewModel editor = TestFolder.NewEditor();
            string msg;

            // Intermediate results are stored in lower case ("J1_1_1" becomes "j1_1_1"). With
            // IntermediateResultOld set, a save replaces that entry. After IntermediateResultNew,
            // a save adds a new one, and the delete removes the entry just added, leaving the
            // first.
            editor.IntermediateResult.Formula = "J1_1_1 + 1";
            Assert.True(editor.IntermediateResultSave(out msg), msg);
            Assert.Equal("j1_1_1 + 1", editor.FormulaItem.IntermediateResultsList.Single().Formula);

            editor.IntermediateResultOld = editor.FormulaItem.IntermediateResultsList.Single();
            editor.IntermediateResult.Formula = "j1_1_1 + 2";
            Assert.True(editor.IntermediateResultSave(out msg), msg);
            Assert.Equal("j1_1_1 + 2", editor.FormulaItem.IntermediateResultsList.Single().Formula);

            editor.IntermediateResultNew();
            editor.IntermediateResult.Formula = "j2_1_1";
            Assert.True(editor.IntermediateResultSave(out msg), msg);
            Assert.Equal(2, editor.FormulaItem.IntermediateResultsList.Count);

            editor.IntermediateResultsDelet();
            Assert.Equal("j1_1_1 + 2", editor.FormulaItem.IntermediateResultsList.Single().Formula);
        }

        [Fact]
        public void FormulaRun_PassesFailsAndNamesAMissingValue()
        {
            FormulaEditViewModel editor = TestFolder.NewEditor();
            editor.FormulaItem.ErrorInfo = "第一行与第二行不符";
            // Uses the helpers abs, max, min, subs, compare and list. With the first values every
            // clause holds: |5 - 4.8| = 0.2 < 0.5, max(5, 4.8, 3) = 5, min(5, 9) = 5,
            // subs("520102", 0, 2) = "52", compare("20", "10") > 0, and "520102" is in the list.
            Saved(editor, "abs(j1_1_1 - j1_2_1) < 0.5 && max(j1_1_1, j1_2_1, 3) == 5 && min(j1_1_1, 9) == 5 && subs(j1_dqdm, 0, 2) == \"52\" && compare(j1_lsgxdm, \"10\") > 0 && list(j1_dqdm, \"520101\", \"520102\")");

            var values = new Dictionary<string, string> { { "j1_1_1", "5" }, { "j1_2_1", "4.8" }, { "j1_dqdm", "520102" }, { "j1_lsgxdm", "20" } };
            // A pass returns an empty string. A failure returns the formula ID and its ErrorInfo,
            // here once because "01" compares below "10" and once because "520103" is not in the
            // list.
            Assert.Equal("", editor.FormulaRun(values));

            values["j1_lsgxdm"] = "01";
            Assert.Equal(new[] { editor.FormulaItem.FormulaID, "第一行与第二行不符" }, editor.FormulaRun(values));
            values["j1_lsgxdm"] = "20";
            values["j1_dqdm"] = "520103";
            Assert.Equal(new[] { editor.FormulaItem.FormulaID, "第一行与第二行不符" }, editor.FormulaRun(values));

            values.Remove("j1_2_1");
            // A missing parameter throws, and the exception message names that parameter.
            Assert.Contains("j1_2_1", Assert.ThrowsAny<Exception>(() => editor.FormulaRun(values)).Message);
        }

        [Fact]
        public void CompileAllFormulaToDll_WritesFormulaDllUntilTheNextSave()
        {
            // The second save stores the added intermediate result with the formula.
            // CompileAllFormulaToDll then writes Formula.dll to the data folder and clears
            // NeedCompile, and the next save sets it again.
            FormulaEditViewModel editor = Saved(TestFolder.NewEditor(), "j1_1_1 > 0");
            editor.IntermediateResult.Formula = "j1_1_2 * 2";
            string msg;
            Assert.True(editor.IntermediateResultSave(out msg), msg);
            Saved(editor, "j1_1_1 > 0");
            Assert.True(editor.NeedCompile());

            Assert.True(editor.CompileAllFormulaToDll(out msg), msg);
            Assert.True(File.Exists(Path.Combine(JTableContext.Instance.DataFolder, "Formula.dll")));
            Assert.False(editor.NeedCompile());

            Saved(editor, "j1_1_1 > 1");
            Assert.True(editor.NeedCompile());

            // The stored item is edited through another manager, which reaches the same shared
            // queue. Its reference to table j9 makes the whole compile fail, with a message
            // prefixed by the formula's ID.
            new JTableFormulaManager().FingdById("1").Formula = "j1_1_1 > j9_1_1";
            Assert.False(editor.CompileAllFormulaToDll(out msg));
            Assert.Contains("公式1：", msg);
        }

        [Fact]
        public void PreviousAndNext_MoveThroughTheFormulasOfTheSameKind()
        {
            FormulaEditViewModel editor = TestFolder.NewEditor();
            // The formulas are saved as b, a, c, yet Previous from c goes to b and then a. So
            // navigation follows the sorted IDs, not the order of insertion, and it returns false
            // at either end.
            Saved(editor, "j1_1_1 > 0", "b");
            Saved(editor, "j1_1_1 > 0", "a");
            Saved(editor, "j1_1_1 > 0", "c");

            Assert.True(editor.Previous());
            Assert.Equal("b", editor.FormulaItem.FormulaID);
            Assert.True(editor.Previous());
            Assert.Equal("a", editor.FormulaItem.FormulaID);
            Assert.False(editor.Previous());
            Assert.True(editor.Next());
            Assert.True(editor.Next());
            Assert.Equal("c", editor.FormulaItem.FormulaID);
            Assert.False(editor.Next());
        }

        [Fact]
        public void IntermediateParam_RecomputesEveryParameterMapAndSaves()
        {
            FormulaEditViewModel editor = Saved(TestFolder.NewEditor(), "j1_1_1 > j2_2_2");
            JTableFormulaManager manager = new JTableFormulaManager();
            // The stored parameter map is emptied and saved. IntermediateParam must rebuild it
            // from the formula text and write it to the file, as the reload shows.
            manager.FingdById("1").ModelParamMapColumnList = new List<ModelParamMapColumn>();
            manager.SaveLoacalFile();

            editor.IntermediateParam();

            Assert.Equal(new[] { "j1_1_1", "j2_2_2" }, Reloaded().FingdById("1").ModelParamMapColumnList.Select(p => p.ParamName));
        }
    }
}
