/*
 * Drives a formula editor: it holds an editable copy of one main formula next to a saved snapshot,
 * plus one intermediate formula being edited. Setting Mappings rebuilds the static ParDic of
 * placeholder values, which every formula check and compile uses. EditeFormulaValue is the shared
 * step for main saves, intermediate saves and batch recomputation. It validates a formula, sorts
 * its variables into table, column and condition parameters, sets RunType, and compiles through
 * JTableFormulaManager. Loading, navigation and reset go through InitialData or
 * CopyDataFromObject, so the working copy and the snapshot are always separate objects.
 */
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.FormulaService;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Formula.View.ViewModel;
using RulesEngine;
using Expression = RulesEngine.Expression;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.Model;

namespace Beldevo.Year_2020_Rep.Formula.View
{
    /// <summary>
    /// 公式编辑器 主视图模型
    /// </summary>
    public class FormulaEditViewModel : ModelBase
    {
        #region 属性

        /// <summary>
        /// 单元格集合
        /// </summary>
        private IEnumerable<JTableLibUnity.Model.ModelJTableMapping> _Mappings;

        /// <summary>
        /// 获取设置 单元格集合
        /// </summary>
        public IEnumerable<JTableLibUnity.Model.ModelJTableMapping> Mappings
        {
            get { return _Mappings; }
            // Assigning a collection rebuilds ParDic straight away, so Mappings must be set before
            // any check, save or run that looks up cell names.
            set
            {
                _Mappings = value;
                SetComputeExpressionParam();
            }
        }





        /// <summary>
        /// 旧的公式项目
        /// </summary>
        private ModelFormulaItem _FormulaItemOld = null;

        /// <summary>
        /// 获得设置旧的公式项目
        /// </summary>
        public ModelFormulaItem FormulaItemOld
        {
            get { return _FormulaItemOld; }
            set
            {
                _FormulaItemOld = value;
                RaisePropertyChanged("FormulaItemOld");
            }
        }

        /// <summary>
        /// 公式项目
        /// </summary>
        private ModelFormulaItem _FormulaItem=null;

        /// <summary>
        /// 获得设置公式项目
        /// </summary>
        public ModelFormulaItem FormulaItem
        {
            get { return _FormulaItem; }
            set
            {
                _FormulaItem = value;
                RaisePropertyChanged("FormulaItem");
            }
        }

        /// <summary>
        /// 中间公式旧结果
        /// </summary>
        private ModelFormulaItem _IntermediateResultOld = null;

        /// <summary>
        /// 获得设置中间公式旧结果
        /// </summary>
        public ModelFormulaItem IntermediateResultOld
        {
            get { return _IntermediateResultOld; }
            set
            {
                _IntermediateResultOld = value;
                RaisePropertyChanged("IntermediateResultOld");
                // The editor only gets a clone of a non-null old value, so edits never touch the
                // original. Assigning null leaves the current IntermediateResult as it is.
                if (_IntermediateResultOld != null)
                {
                    IntermediateResult =_IntermediateResultOld.DeepCloneWithCollection();
                }
            }
        }
        /// <summary>
        /// 中间公式
        /// </summary>
        private ModelFormulaItem _IntermediateResult=null;

        /// <summary>
        /// 获得设置中间公式
        /// </summary>
        public ModelFormulaItem IntermediateResult
        {
            get { return _IntermediateResult; }
            set
            {
                _IntermediateResult = value;
                RaisePropertyChanged("IntermediateResult");
            }
        }

        /// <summary>
        /// 公式服务
        /// </summary>
        public JTableFormulaManagerBase JTableFormulaManager { get; set; }

        /// <summary>
        /// 穿插生成的虚拟参数字典
        /// </summary>
        private static Dictionary<string, string> ParDic { get; set; }
        #endregion

        #region 方法


        /// <summary>
        /// 初始化时使用的构造函数
        /// </summary>
        public FormulaEditViewModel()
        {
            // The manager is created before InitialData because InitialData looks up formulas
            // through it.
            JTableFormulaManager = new JTableFormulaManager();
            InitialData();
        }
        /// <summary>
        /// 检查当前的公式
        /// </summary>
        /// <param name="msg">检查的信息</param>
        /// <returns></returns>
        internal bool CheckFormula(out string msg)
        {
            // The cheap local checks run first. The manager's parse runs only if they pass, and a
            // non-null Expression from it means the formula is valid. msg holds the message from
            // whichever step failed.
            var retrun = PreCheck(out msg, FormulaItem);
            if (retrun)
            {
                retrun = JTableFormulaManager.CheckFormula(FormulaItem.Formula,out msg,ParDic)!=null;
            }
            return retrun;
        }

        /// <summary>
        /// 公式保存按钮是否可用
        /// </summary>
        /// <returns></returns>
        internal bool CanFormulaSave()
        {
            // Save becomes available as soon as the working copy differs from the snapshot last
            // loaded or saved.
            return !FormulaItemOld.IsSameValue(FormulaItem);
        }
        /// <summary>
        /// 主公式的保存命令
        /// </summary>
        /// <param name="msg">保存结果</param>
        /// <returns></returns>
        internal bool FormulaSave(out string msg)
        {
            msg = string.Empty;
            FormulaItem.Formula = FormulaItem.Formula;
            bool isSuccess = false;

            //检测是否修改为系统公式
            if (!CommentConfig.SystemFormulaCanEdite)
            {
                ModelFormulaItem temp = JTableFormulaManager.FingdById(FormulaItem.FormulaID);
                if (null != temp && temp.SFZDY == 1)
                {
                    //说明是修改的系统公式
                    msg = "系统公式不允许编辑";
                    return false;
                }
            }

            if (FormulaItem.FormulaID.Length > 20)
            {
                msg = "系统公式编号允许20字符以内！";
                return false;
            }

            // Only ASCII letters and digits are allowed, so an ID such as "AB12" passes while
            // "AB-12" or an empty ID fails.
            Regex reg = new Regex("^[A-Za-z0-9]+$");
            var isM = reg.IsMatch(FormulaItem.FormulaID);
            if (!isM)
            {
                msg = "系统公式编号必须是数字或者字母！";
                return false;
            }

            try
            {
                // Each intermediate formula gets a fresh 32-character hex ModelFormulaItemStrID on
                // every save attempt, before the main formula is validated.
                foreach (var item in this.FormulaItem.IntermediateResultsList)
                {
                    item.ModelFormulaItemStrID = Guid.NewGuid().ToString().Replace("-", "");
                }
                // Validation works on FormulaItem itself, so its parameter lists and RunType are
                // rebuilt even if the later persist fails.
                isSuccess = EditeFormulaValue(out msg, FormulaItem);
                if (isSuccess)
                {
                    isSuccess = JTableFormulaManager.AddorSaveFormula(this.FormulaItem);
                }
                if (isSuccess)
                {
                    // After a successful persist, the snapshot is replaced with a deep clone, so
                    // CanFormulaSave returns false until the next edit.
                    this.FormulaItemOld = this.FormulaItem.DeepCloneWithCollection();
                }
            }
            catch (Exception ex)
            {
                msg = "保存公式失败:" + ex.Message;
                isSuccess = false;
            }
            return isSuccess;

        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        internal void InitialData(string id = "-1")
        {
            this.FormulaItemOld =null;
            // "-1" is the marker for no ID, which means a new formula. An ID that is not found
            // also falls through to the default item.
            if (id != "-1")
            {
                this.FormulaItemOld =JTableFormulaManager.FingdById(id);
            }
            if (this.FormulaItemOld == null)
            {
                this.FormulaItemOld = GetDefultModelFormulaItem();
            }
            this.FormulaItem = this.FormulaItemOld.DeepCloneWithCollection();
            // Loading any formula also clears the intermediate editor to a blank item.
            IntermediateResultNew();
        }

        /// <summary>
        /// 保存中间公式
        /// </summary>
        /// <param name="msg">保存结果</param>
        /// <returns></returns>
        internal bool IntermediateResultSave(out string msg)
        {
            msg = string.Empty;
            // Intermediate formula text is stored in lower case, matching the lower-cased variable
            // names and the lower-case function keys registered in SetComputeExpressionParam.
            this.IntermediateResult.Formula = IntermediateResult.Formula.ToLower();
            ModelFormulaItem formula = this.IntermediateResult.DeepCloneWithCollection();
            if (string.IsNullOrEmpty(formula.ModelFormulaItemStrID))
            {
                formula.ModelFormulaItemStrID = Guid.NewGuid().ToString().Replace("-", "");
            }
            // false turns off the at-least-one-cell rule, so an intermediate formula may use only
            // formula parameters.
            bool isSuccess = EditeFormulaValue(out msg, formula, false);
            if (!isSuccess) return isSuccess;
            var list = this.FormulaItem.IntermediateResultsList.Where(item => item.FormulaID == formula.FormulaID);
            // This is an upsert by FormulaID: a new ID is appended, and an existing entry is
            // overwritten in place so the list keeps the same object.
            if (list.Count() == 0)
            {
                this.FormulaItem.IntermediateResultsList.Add(formula);
            }
            else
            {
                ModelFormulaItem temp = list.First();
                temp.CopyDataFromObject(formula);
            }
            return true;
        }

        /// <summary>
        /// 删除中间公式
        /// </summary>
        internal void IntermediateResultsDelet()
        {
            // The clone is only used to read the FormulaID to remove.
            ModelFormulaItem fmi = IntermediateResult.DeepCloneWithCollection();
            var list = FormulaItem.IntermediateResultsList.Where(item => item.FormulaID == fmi.FormulaID);
            if (list.Count() == 0) return;
            // The matches are copied into a separate list because removing items from the list
            // while enumerating the lazy Where over it would throw.
            var ls = list.ToList();
            foreach (ModelFormulaItem item in ls)
            {
                FormulaItem.IntermediateResultsList.Remove(item);
            }
        }

        /// <summary>
        /// 新建公式
        /// </summary>
        internal void FormulaNew()
        {
            this.FormulaItemOld = GetDefultModelFormulaItem();
            // The fresh default is copied into the existing FormulaItem object instead of
            // replacing it.
            FormulaReset();
            IntermediateResultNew();
        }

        /// <summary>
        /// 公式重置
        /// </summary>
        internal void FormulaReset()
        {
            this.FormulaItem.CopyDataFromObject(this.FormulaItemOld);
        }

        /// <summary>
        /// 显示系统公式窗口
        /// </summary>
        internal void ShowSysFormula()
        {
            // Index 0 opens the list window on system formulas, and index 1 on custom formulas.
            ShowWinFormulaList(0);
        }

        /// <summary>
        /// 显示自定义公式窗口
        /// </summary>
        internal void ShowSelfFormula()
        {
            ShowWinFormulaList(1);
        }
        /// <summary>
        /// 公式运算
        /// </summary>
        /// <param name="Paramdic"></param>
        internal object FormulaRun(Dictionary<string, string> Paramdic)
        {
            string msg;
            // The formula is parsed again against ParDic to get an Expression. Paramdic then
            // supplies the real values for the run, and the check message is not used.
            Expression expression = JTableFormulaManager.CheckFormula(FormulaItem.Formula, out msg, ParDic);
            var result=JTableFormulaManager.RunCSFormula(expression,Paramdic,FormulaItem);
            return result;
        }
        /// <summary>
        /// 编译所有的自定义公式时出去重新生成
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool CompileAllFormulaToDll(out string msg)
        {
            msg = "";
            // Compiles every stored formula with the current ParDic placeholders. Any message from
            // the manager comes back through msg.
            return JTableFormulaManager.CompileAllFormulaToDll(ref msg, ParDic);
        }

/// <summary>
/// 查看是否有需要编译的数据
/// </summary>
/// <returns></returns>
        public bool NeedCompile()
        {
            return JTableFormulaManager.NeedCompile();
        }

        public string GetSourcelsgxdm(string sourcelsgxdm, string table)
        {
            // Both parts are trimmed and joined with an underscore, so (" abc ", " t1 ") gives
            // "t1_abc". This is the same key shape that SetComputeExpressionParam adds to ParDic
            // for each table.
            string sb = string.Format("{0}_{1}", table.Trim(), sourcelsgxdm.Trim());
            return sb;
        }
        #endregion

        #region 辅助方法

        /// <summary>
        /// 窗体列表显示
        /// </summary>
        /// <param name="index"></param>
        private void ShowWinFormulaList(int index)
        {
            WinFormulaList winFormulaList = new WinFormulaList();
            winFormulaList.ShowIndex(index);
            // The dialog is modal. A formula picked in it is reloaded by ID, which replaces both
            // the snapshot and the working copy.
            winFormulaList.ShowDialog();
            if (winFormulaList.EditedItem != null)
            {
                InitialData(winFormulaList.EditedItem.FormulaID);
            }
        }

        /// <summary>
        /// 检测是否正确
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool PreCheck(out string msg, ModelFormulaItem formula)
        {
            msg = null;
            if (string.IsNullOrEmpty(formula.Formula))
            {
                msg = "请输入校验公式！";
                return false;
            }
            // A null or empty ErrorInfo passes. Only text longer than 500 characters is rejected.
            if (!string.IsNullOrEmpty(formula.ErrorInfo) && formula.ErrorInfo.Length > 500)
            {
                msg = "出错信息长度不能超过500！";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 根据公式生成参数映射并编译
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="NeededCellParm"></param>
        /// <returns></returns>
        private bool EditeFormulaValue(out string msg,ModelFormulaItem formula, bool NeededCellParm = true)
        {
            var retrun = PreCheck(out msg, formula);
            if (!retrun)
            {
                return retrun;
            }
            // ParDic gives the parser a value for every known cell and condition name, so unknown
            // names make the check fail here.
            Expression expression = JTableFormulaManager.CheckFormula(formula.Formula, out msg, ParDic);
            if (expression == null)
            {
                return false;
            }
            // The derived state is reset before it is rebuilt, so repeated calls do not pile up
            // parameters or table names. RunType starts at 1 and may be raised later to 2 or 3.
            formula.RunType = 1;
            formula.ModelParamMapColumnList.Clear();
            formula.JBDM = "";
            formula.DbTableNames.Clear();
            expression.Variables = ComputeExpression.GetVariables(expression.tree);
            // A formula with no variables at all, such as a constant expression, is rejected.
            if (expression.Variables == null || expression.Variables.Count == 0)
            {
                msg = "参数为空！";
                return false;
            }
            List<string> variables = new List<string>();
            foreach (var item in expression.Variables)
            {
                variables.Add(item.Trim().ToLower());
            }
            // Names are trimmed, lower-cased and de-duplicated, so " A1" and "a1" become one
            // parameter.
            List<string> paramSource = variables.Distinct().ToList();
            foreach (var par1 in paramSource)
            {
                string par = par1.Trim();
                ModelParamMapColumn param = new ModelParamMapColumn();
                param.Id = Guid.NewGuid().ToString();
                param.ParamName = par;
                int order = -1;
                // A name containing the All marker refers to a whole row or column. It becomes one
                // 变量 parameter with a sub-parameter for each mapping item, named by the item's
                // OrgPosition at the order found by CellNameToMapping. Write-only items get an
                // empty column name. Any such parameter sets RunType to 2.
                if (par.Contains(FormulaCommentString.All))
                {
                    ModelJTableMapping map = MappingCellHelper.CellNameToMapping(Mappings, par, ref msg, ref order);
                    if (map == null)
                    {
                        return false;
                    }
                    param.DbTableName = map.DataTableName;
                    if (!formula.DbTableNames.Contains(param.DbTableName))
                    {
                        formula.DbTableNames.Add(param.DbTableName);
                        // Each table name is added to JBDM only once, followed by "&".
                        formula.JBDM += string.Format("{0}&", param.DbTableName);
                    }
                    param.ParamType = (int)ParamType.变量;
                    param.DbColumnNameList = new List<ModelParamMapColumn>();
                    foreach (ModelJTableMappingItem item in map.Items)
                    {
                        ModelParamMapColumn subParam = new ModelParamMapColumn();
                        subParam.DbTableName = map.DataTableName;
                        subParam.ParamName = item.OrgPosition[order].ToString();
                        if (item.DataOption == ReadWriteOptions.Write)
                        {
                            subParam.DbColumnName = "";
                        }
                        else
                        {
                            subParam.DbColumnName = item.DataColumnName;
                        }
                        param.DbColumnNameList.Add(subParam);
                    }
                    formula.RunType = 2;
                }
                else if (par.StartsWith(FormulaCommentString.J))
                {
                    ModelJTableMapping map = MappingCellHelper.CellNameToMapping(Mappings, par, ref msg, ref order);
                    if (map == null)
                    {
                        return false;
                    }
                    param.DbColumnName = map.Items[0].DataColumnName;
                    param.DbTableName = map.DataTableName;
                    if (!formula.DbTableNames.Contains(param.DbTableName))
                    {
                        formula.DbTableNames.Add(param.DbTableName);
                        formula.JBDM += string.Format("{0}{1}", param.DbTableName, FormulaCommentString.DbTableNameJionStr);
                    }
                    if (par.Contains(FormulaCommentString.Sourcelsgxdm) || par.Contains(FormulaCommentString.Sourcedqdm))
                    {
                        param.ParamType = (int)ParamType.匹配条件;
                    }
                    else
                    {
                        param.ParamType = (int)ParamType.变量;
                    }
                }
                else if (FormulaCommentString.ExpressionDmStr.Contains(par))
                {
                    // A name listed in ExpressionDmStr becomes a 匹配条件 with no column.
                    param.DbColumnName = "";
                    param.ParamType = (int)ParamType.匹配条件;
                }
                else
                {
                    // Any other name is treated as a 公式参数. It is not stored in
                    // ModelParamMapColumnList.
                    param.ParamType = (int)ParamType.公式参数;
                }
                if (param.ParamType != (int)ParamType.公式参数)
                {
                    formula.ModelParamMapColumnList.Add(param);
                }
                formula.InitialData();
            }
            
            // NeededCellParm is true only for main formula saves. Intermediate and batch calls may
            // reference no table at all.
            if (formula.DbTableNames.Count == 0)
            {
                if (NeededCellParm)
                {
                    msg = "最少选择一个单元格！";
                    return false;
                }
            }
            // 特殊处理
            if (!string.IsNullOrEmpty(formula.Extend))
            {
                // Any Extend text sets RunType to 3, replacing the 1 or 2 set above. The trimmed
                // text must parse as a CommentSpecialFormula member name (case-sensitive) or as a
                // numeric string, or the save is refused.
                formula.RunType = 3;
                formula.Extend = formula.Extend.Trim();
                object result = null;
                try
                {
                    result = Enum.Parse(typeof(CommentSpecialFormula), formula.Extend);
                }
                catch
                {
                    result = null;
                }
                if (result == null)
                {
                    msg = "特殊处理输入的文字不在给定范围！";
                    return false;
                }
            }

            // The join separator is trimmed from both ends of JBDM. For tables A and B joined with
            // the separator, the trailing separator is removed, and the result is written to both
            // JBDM and DbTableName.
            formula.DbTableName = formula.JBDM = formula.JBDM.Trim(FormulaCommentString.DbTableNameJionStr);

            try
            {
                // A compile exception is turned into a false result, with the exception's message
                // in msg.
                JTableFormulaManager.CompileFormula(expression, formula);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
            // The generated code is stored on the formula only after compilation succeeds.
            formula.FormulaRun = JTableFormulaManager.GetCSFromExpression(expression, formula);
            return true;
        }

        /// <summary>
        /// 新建中间公式
        /// </summary>
        internal void IntermediateResultNew()
        {
            // Each blank intermediate formula gets its own 32-character hex FormulaID, so saving
            // it without changing the ID appends a new entry instead of overwriting an existing
            // one.
            ModelFormulaItem item = new ModelFormulaItem(2, 2, 1);
            item.FormulaID = Guid.NewGuid().ToString().Replace("-", "");
            item.ModelFormulaItemStrID = Guid.NewGuid().ToString().Replace("-", "");
            IntermediateResult = item;
        }

        /// <summary>
        /// 获得缺省的实体
        /// </summary>
        /// <returns></returns>
        private ModelFormulaItem GetDefultModelFormulaItem()
        {
            // The search starts at the collection count plus one and counts up until the ID is
            // free. With 5 stored formulas and a DQDM of "11", it tries "116". If that exists, it
            // tries "117", and so on.
            int number = JTableFormulaManager.ModelFormulaItemCollection.Count + 1;
            string id = number.ToString();
            id=GetId(number,id);
            ModelFormulaItem oldItem = null;
            do
            {
                oldItem = JTableFormulaManager.FingdById(id);
                if (oldItem != null)
                {
                    number++;
                    id = GetId(number, id);
                }
            }
            while (oldItem != null);

            return new ModelFormulaItem(2, 2, 1) { FormulaID = id };
        }

        private static string GetId(int number, string id)
        {
            id = number.ToString();
            // The DQDM prefix is used only when the user context, its AccountRegionInfo and its
            // DQDM are all present. Otherwise the bare number is used.
            if (UserContext.Instance != null && UserContext.Instance.AccountRegionInfo != null && !string.IsNullOrEmpty(UserContext.Instance.AccountRegionInfo.DQDM))
            {
                id = UserContext.Instance.AccountRegionInfo.DQDM + number.ToString();
            }
            return id;
        }

        /// <summary>
        /// 设置穿插生成时的虚拟参数
        /// </summary>
        private void SetComputeExpressionParam()
        {
            // Function names are registered with the checker as lower-case to upper-case pairs,
            // and "list" goes in a separate second dictionary.
            Dictionary<string, string> paramDic1 = new Dictionary<string, string>();
            paramDic1.Add("abs", "ABS");
            paramDic1.Add("max", "MAX");
            paramDic1.Add("min", "MIN");
            paramDic1.Add("subs", "SUBS");
            paramDic1.Add("compare", "COMPARE");
            paramDic1.Add("isletter", "ISLETTER");
            paramDic1.Add("dqdm52tonumber", "DQDM52TONUMBER");
            //因为都要用小写
            Dictionary<string, string> paramDic2 = new Dictionary<string, string>();
            paramDic2.Add("list", "LIST");
            FormulaCheck.SetParameters(paramDic1, paramDic2);

            //表达式的虚拟参数
            ParDic = new Dictionary<string, string>();
            foreach (string str in FormulaCommentString.ExpressionDmStr)
            {
                // Each ExpressionDmStr name gets a quoted string literal, so the parser treats it
                // as a string value.
                ParDic.Add(str, "\"1712sdddd34567hddhdddsdsdsd\"");
            }
            foreach (ModelJTableMapping jTableMap in Mappings)
            {
                foreach (ModelJTableMappingItem map in jTableMap.Items)
                {
                    // Items with no OrgPosition have no cell name and are skipped.
                    if (map.OrgPosition == null || map.OrgPosition.Length <= 0)
                    {
                        continue;
                    }
                    // Each item adds three names: the single cell, its whole-column form and its
                    // whole-row form. Each gets the numeric placeholder "1".
                    string cellName = MappingCellHelper.GetCellName(jTableMap, map);
                    ParDicAddValue(cellName);

                    cellName = MappingCellHelper.GetCellColumnNameWithAll(jTableMap, map);
                    ParDicAddValue(cellName);
                    cellName = MappingCellHelper.GetCellRowNameWithAll(jTableMap, map);
                    ParDicAddValue(cellName);
                }

                string str1 = GetSourcelsgxdm(FormulaCommentString.Sourcelsgxdm, jTableMap.DataTableName);
                string str2 = GetSourcelsgxdm(FormulaCommentString.Sourcedqdm, jTableMap.DataTableName);
                // The indexer is used here instead of Add, so several mappings that share a
                // DataTableName just overwrite the same two keys.
                ParDic[str1] = "\"1712sdddd34567hddhdddsdsdsd\"";
                ParDic[str2] = "\"1712sdddd34567hddhdddsdsdsd\"";
            }
        }

        private void ParDicAddValue(string cellName)
        {
            // The first registration of a name wins. Later duplicates, such as a row-all name
            // shared by several cells, are skipped because Add would throw on them.
            if (!ParDic.Keys.Contains(cellName))
            {
                ParDic.Add(cellName, string.Format("1"));
            }
        }

        #endregion

        #region 临时公式编辑配置
        /// <summary>
        /// 上一条公式
        /// </summary>
        /// <returns></returns>
        internal bool Previous()
        {
            bool r = false;
            List<ModelFormulaItem> ls;
            int index;
            // At index 0 there is no previous formula, so the method returns false and nothing
            // loads.
            GetCurrentIndex(out ls, out index);
            if (index != 0)
            {
                r = true;
                InitialData(ls[index - 1].FormulaID);
            }
            return r;
        }

        private void GetCurrentIndex(out List<ModelFormulaItem> list, out int index)
        {
            // Navigation is limited to formulas with the same SFZDY as the current one, sorted by
            // FormulaID as strings. IDs "1", "2" and "10" are sorted as "1", "10", "2".
            var modelFormulaItems = JTableFormulaManager.ModelFormulaItemCollection.Where(f => f.SFZDY == FormulaItem.SFZDY);
            modelFormulaItems = modelFormulaItems.OrderBy(f => f.FormulaID);
            list = modelFormulaItems.ToList();
            // If the current ID is not in the list, the loop ends with index equal to the list
            // count.
            index = 0;
            foreach (var i in list)
            {
                if (i.FormulaID == this.FormulaItem.FormulaID)
                    break;
                index++;
            }
        }

        /// <summary>
        /// 下一条公式
        /// </summary>
        /// <returns></returns>
        internal bool Next()
        {
            {
                bool r = false;
                List<ModelFormulaItem> ls;
                int index;
                GetCurrentIndex(out ls, out index);
                // On the last formula, the method returns false and nothing loads.
                if (index < ls.Count - 1)
                {
                    r = true;
                    InitialData(ls[index + 1].FormulaID);
                }
                return r;
            }
        }
        #endregion

        /// <summary>
        /// 方案开始计算
        /// </summary>
        public void IntermediateParam()
        {
            string msg;
            // Works on a snapshot of the queue's collection, which is a different source from
            // JTableFormulaManager's own collection.
            var formulaItems = JTableFormulaQueue.Instance.ModelFormulaItemCollection.ToList();
            int i = 0;
            foreach (ModelFormulaItem formulaItem in formulaItems)
            {
                i++;
                // Each formula is rebuilt on a clone with the cell requirement turned off. Only
                // the new parameter map list is copied back to the original.
                ModelFormulaItem formulaItemquan = formulaItem.DeepCloneWithCollection();
                bool isSuccess = EditeFormulaValue(out msg, formulaItemquan, false);
                // The first failure stops the batch with a generic exception, so formulas after it
                // are not updated and nothing is saved.
                if (!isSuccess)
                    throw new Exception("编译错误");
                formulaItem.ModelParamMapColumnList = formulaItemquan.ModelParamMapColumnList;

            }
            // The local file is written only after every formula has been rebuilt.
            JTableFormulaManager.SaveLoacalFile();
        }
    }
}
