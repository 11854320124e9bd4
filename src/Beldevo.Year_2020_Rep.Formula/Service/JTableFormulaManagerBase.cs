/*
 * Base for the formula service. The concrete methods keep the shared formula queue
 * (JTableFormulaQueue.Instance) in step with its local file, and the abstract methods leave
 * checking, code generation, compiling and running to a subclass. Every method that changes the
 * collection first edits the shared ObservableCollection and then calls SaveLoacalFile, so each
 * change is written out at once. Formulas are keyed by FormulaID and grouped by SFZDY. OutPut and
 * Import use SFZDY to select one kind of formula.
 */
using Beldevo.Model;
using RulesEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Beldevo.Year_2020_Rep.Formula.Service
{
    /// <summary>
    /// 公式服务：公式队列的存取，以及公式的检查、编译和运行
    /// </summary>
    public abstract class JTableFormulaManagerBase
    {
        /// <summary>
        /// 公式集合
        /// </summary>
        public ObservableCollection<ModelFormulaItem> ModelFormulaItemCollection
        {
            // The collection is not cached. Every manager reads whatever queue the singleton holds
            // at that moment, so a change made through one manager is seen by the others.
            get { return JTableFormulaQueue.Instance.ModelFormulaItemCollection; }
        }

        /// <summary>
        /// 按编号查找公式
        /// </summary>
        public ModelFormulaItem FingdById(string id)
        {
            return ModelFormulaItemCollection.FirstOrDefault(f => f.FormulaID == id);
        }

        /// <summary>
        /// 添加或保存公式
        /// </summary>
        public bool AddorSaveFormula(ModelFormulaItem item)
        {
            ModelFormulaItem copy = item.DeepCloneWithCollection();
            ModelFormulaItem old = FingdById(item.FormulaID);
            if (old == null)
            {
                ModelFormulaItemCollection.Add(copy);
            }
            else
            {
                // An existing ID is replaced at its own index, so list order is kept. A new ID is
                // appended at the end.
                ModelFormulaItemCollection[ModelFormulaItemCollection.IndexOf(old)] = copy;
            }
            SaveLoacalFile();
            return true;
        }

        /// <summary>
        /// 按编号删除公式
        /// </summary>
        public void DeletFormulaByIdList(List<string> ids)
        {
            // ToList takes a snapshot first, because removing items while enumerating the live
            // Where query would break the enumeration.
            foreach (ModelFormulaItem item in ModelFormulaItemCollection.Where(f => ids.Contains(f.FormulaID)).ToList())
            {
                ModelFormulaItemCollection.Remove(item);
            }
            SaveLoacalFile();
        }

        /// <summary>
        /// 导出某类公式
        /// </summary>
        public void OutPut(string file, int sfzdy)
        {
            JTableFormulaQueue.WriteFile(file, ModelFormulaItemCollection.Where(f => f.SFZDY == sfzdy));
        }

        /// <summary>
        /// 覆盖导入：文件中的公式替换该类的全部公式，以及其他类中编号相同的公式
        /// </summary>
        public void Import(string file, int sfzdy)
        {
            List<ModelFormulaItem> items = JTableFormulaQueue.ReadFile(file);
            // Removal covers all of this kind plus any item of another kind whose ID is in the
            // file, so IDs stay unique. For example, importing a file holding "b" as kind 1
            // removes every kind-1 item and also the kind-2 "b".
            foreach (ModelFormulaItem item in ModelFormulaItemCollection.Where(f => f.SFZDY == sfzdy || items.Any(i => i.FormulaID == f.FormulaID)).ToList())
            {
                ModelFormulaItemCollection.Remove(item);
            }
            foreach (ModelFormulaItem item in items)
            {
                item.SFZDY = sfzdy;
                ModelFormulaItemCollection.Add(item);
            }
            SaveLoacalFile();
        }

        /// <summary>
        /// 保存本地公式文件
        /// </summary>
        public void SaveLoacalFile()
        {
            JTableFormulaQueue.Instance.Save();
        }

        public abstract Expression CheckFormula(string formula, out string msg, Dictionary<string, string> parDic);

        public abstract string GetCSFromExpression(Expression expression, ModelFormulaItem item);

        public abstract void CompileFormula(Expression expression, ModelFormulaItem item);

        public abstract object RunCSFormula(Expression expression, Dictionary<string, string> paramDic, ModelFormulaItem item);

        public abstract bool CompileAllFormulaToDll(ref string msg, Dictionary<string, string> parDic);

        public abstract bool NeedCompile();
    }
}
