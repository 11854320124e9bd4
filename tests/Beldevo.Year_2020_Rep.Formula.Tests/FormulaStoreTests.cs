/*
 * Tests the parts below the editor. SelectCellViewModel reads the table mappings of the context
 * folder. MappingCellHelper.CellNameToMapping resolves cell, whole-row, whole-column and key
 * names. The manager's delete, export and overwriting import are checked both in the file and in
 * the shared collection.
 */
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.Formula.View;
using Beldevo.Year_2020_Rep.FormulaService;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Beldevo.Year_2020_Rep.Formula.Tests
{
    public class FormulaStoreTests
    {
        [Fact]
        public void SelectCellViewModel_ReadsTheMappingsOfTheContextFolder()
        {
            TestFolder.Create();
            SelectCellViewModel viewModel = new SelectCellViewModel();
            Assert.Equal(new[] { "j1", "j2" }, viewModel.Mappings.Select(m => m.DataTableName));
            Assert.Equal("j1", viewModel.Mapping.DataTableName);
            Assert.Equal(2020, viewModel.Year);
        }

        [Fact]
        public void CellNameToMapping_ResolvesCellsColumnsRowsAndKeys()
        {
            TestFolder.Create();
            var mappings = new SelectCellViewModel().Mappings;
            string msg = null;
            int order = -1;

            // A single cell resolves to one item: j1_2_1 is row 2, column 1, which gives column
            // j1_c21.
            Assert.Equal("j1_c21", MappingCellHelper.CellNameToMapping(mappings, "j1_2_1", ref msg, ref order).Items.Single().DataColumnName);

            // order is set to the index in each item's OrgPosition that varies. It is 0 (the row)
            // for j2_all_2, whose items are rows 1 and 2 of column 2. It is 1 for the whole row
            // j1_2_all.
            ModelJTableMapping column = MappingCellHelper.CellNameToMapping(mappings, "j2_all_2", ref msg, ref order);
            Assert.Equal(0, order);
            Assert.Equal("j2", column.DataTableName);
            Assert.Equal(new[] { 1, 2 }, column.Items.Select(i => i.OrgPosition[order]));

            ModelJTableMapping row = MappingCellHelper.CellNameToMapping(mappings, "j1_2_all", ref msg, ref order);
            Assert.Equal(1, order);
            Assert.Equal(new[] { "j1_c21", "j1_c22" }, row.Items.Select(i => i.DataColumnName));

            // A key name resolves to that table's key column rather than to a cell.
            Assert.Equal("dqdm", MappingCellHelper.CellNameToMapping(mappings, "j2_dqdm", ref msg, ref order).Items[0].DataColumnName);

            // An unknown table and a position outside the mapping both return null and put the
            // requested name into msg.
            Assert.Null(MappingCellHelper.CellNameToMapping(mappings, "j9_1_1", ref msg, ref order));
            Assert.Contains("j9_1_1", msg);
            Assert.Null(MappingCellHelper.CellNameToMapping(mappings, "j1_3_1", ref msg, ref order));
            Assert.Contains("j1_3_1", msg);
        }

        [Fact]
        public void DeleteOutPutAndCoverImport_ActOnTheStoredFormulas()
        {
            string folder = TestFolder.Create();
            JTableFormulaManager manager = new JTableFormulaManager();
            manager.AddorSaveFormula(new ModelFormulaItem(1, 1, 1) { FormulaID = "s1" });
            manager.AddorSaveFormula(new ModelFormulaItem(2, 2, 1) { FormulaID = "a" });
            manager.AddorSaveFormula(new ModelFormulaItem(2, 2, 1) { FormulaID = "b" });

            // The deletion is already in the local file, as the direct read-back shows.
            manager.DeletFormulaByIdList(new List<string> { "a" });
            Assert.Equal(new[] { "s1", "b" }, JTableFormulaQueue.ReadFile(JTableFormulaQueue.Instance.LocalFile).Select(f => f.FormulaID));

            string file = Path.Combine(folder, "out.xml");
            // The export holds only kind 2, so only b. After adding c, importing as kind 2 removes
            // b and c and adds b back, leaving s1, b. Importing as kind 1 removes s1 and the
            // kind-2 b, which has the same ID, and adds b as kind 1, so b appears once.
            manager.OutPut(file, 2);
            manager.AddorSaveFormula(new ModelFormulaItem(2, 2, 1) { FormulaID = "c" });
            manager.Import(file, 2);
            Assert.Equal(new[] { "s1", "b" }, manager.ModelFormulaItemCollection.Select(f => f.FormulaID));

            manager.Import(file, 1);
            Assert.Equal(new[] { "b" }, manager.ModelFormulaItemCollection.Where(f => f.SFZDY == 1).Select(f => f.FormulaID));
            Assert.Single(manager.ModelFormulaItemCollection, f => f.FormulaID == "b");

            // ReadFile runs before anything is removed, so a malformed file throws and the
            // collection is left as it was.
            File.WriteAllText(file, "not xml");
            Assert.ThrowsAny<System.Exception>(() => manager.Import(file, 2));
        }
    }
}
