/*
 * Tests that insert rows into this test's Data.db through SqliteHelper, save formulas the way the
 * editor does, and count failing units with DbFormulaRunner. One test checks that a new Data.db
 * has each mapped table with its mapped columns, in mapping order.
 */
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Configuration.DbOperate;
using Beldevo.Year_2020_Rep.Formula.DbOperate;
using Beldevo.Year_2020_Rep.Formula.View;
using Beldevo.Year_2020_Rep.JTableLib.Common;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Microsoft.Data.Sqlite;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Beldevo.Year_2020_Rep.Formula.Tests
{
    /// <summary>
    /// 在临时目录的 Data.db 上运行公式，统计未通过的填报单位
    /// </summary>
    public class FormulaNotPassCountTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and
        /// database.
        /// </summary>
        private readonly string folder = TestFolder.Create();

        [Fact]
        public void NewDataDbHasTheMappedTables()
        {
            foreach (ModelJTableMapping mapping in ReporterConfigratrue.ReadAllMapping(JTableContext.Instance.JTableXMLFolder()))
            {
                DataTable table = new SqliteHelper().GetTable(mapping.DataTableName);
                Assert.Equal(mapping.Items.Select(i => i.DataColumnName), table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            }
            Assert.True(File.Exists(Path.Combine(folder, "Data.db")));
        }

        [Fact]
        public void CountsUnitsThatFail()
        {
            Execute("INSERT INTO j1 (lsgxdm, dqdm, j1_c11, j1_c12, j1_c21) VALUES ('01', '11', 1.5, 1.25, 1), ('02', '11', 2, 3, -1), ('03', '12', 7, NULL, 4), ('04', '11', NULL, NULL, NULL)");
            Execute("INSERT INTO j2 (lsgxdm, dqdm, j2_c11) VALUES ('01', '11', 1.5), ('02', '11', 5), ('03', '12', 3), ('05', '11', 0)");
            DbFormulaRunner runner = new DbFormulaRunner();

            // 一张表：02 未通过，03 的空单元格为 0
            Assert.Equal(1, runner.GetNotPassCount(Save("j1_1_1 >= j1_1_2")));
            // 两张表按 lsgxdm 对应：02 未通过，03 因 dqdm 通过，04、05 只在一张表中
            Assert.Equal(1, runner.GetNotPassCount(Save("j1_1_1 == j2_1_1 || dqdm == \"12\"")));
            // Only units found in both tables count: 01 (1.5) and 02 (2 is not above 2) fail, and
            // 03 (7) passes, which gives 2.
            Assert.Equal(2, runner.GetNotPassCount(Save("j1_lsgxdm == j2_lsgxdm && j1_1_1 > 2")));
            // 整列：任一位置为负即未通过（02 的第 2 行）
            Assert.Equal(1, runner.GetNotPassCount(Save("j1_all_1 >= 0")));
        }

        /// <summary>
        /// 像公式编辑器一样保存公式，生成参数映射
        /// </summary>
        private static ModelFormulaItem Save(string formula)
        {
            // Built like TestFolder.NewEditor but without creating another folder, so the formula
            // is saved into this test's folder.
            FormulaEditViewModel viewModel = new FormulaEditViewModel { Mappings = new SelectCellViewModel().Mappings };
            viewModel.FormulaItem.Formula = formula;
            string msg;
            Assert.True(viewModel.FormulaSave(out msg), msg);
            return viewModel.FormulaItem;
        }

        private static void Execute(string sql)
        {
            // Each statement opens its own connection, and disposing the command and connection
            // closes it before the runner reads.
            using (SqliteConnection connection = new SqliteHelper().Open())
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }
    }
}
