/*
 * Backs the formula selection window. It offers table names for a picker, holds filter text and
 * flags, and turns button arguments into changes on the shared
 * JTableFormulaQueue.Instance.ModelFormulaItemCollection. CommandBtn routes each argument to
 * ExecuteButtonCommand, which either trims filter text for "select" or moves checked items between
 * runnable and not runnable. It then re-raises the same argument through StringArgCommandHandler
 * so the window can reload or close. CanRun reads the same shared collection, so its answer
 * reflects every earlier AddCanRun and RemoveCanRun.
 */
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.Formula.View.ViewModel;
using GalaSoft.MvvmLight.Command;
using log4net;
using System;
using System.Collections.ObjectModel;

namespace Beldevo.Year_2020_Rep.Formula.FormulaView.ViewModel
{
    public class WinFormulaListSelectedViewModel : ViewModelBaseWithCommand
    {
        private bool _allFormula;  //全部公式
        private bool _SuggestiveFormula;//建议公式
        private bool _MandatoryFormula;//执行公式
        private string _FormulaInfo;//公式名称
        private string _FormulaId;//公式编号
        private string _JTablesSelectedItem;//当前选择的表格

        #region//事件
        /// <summary>
        /// This event has the same name as the base class event, so it hides it; handlers added
        /// through a reference of this type receive CommandBtn arguments, not those of the base
        /// StringArgCommand.
        /// </summary>
        public event Action<string> StringArgCommandHandler;
        #endregion
        /// <summary>
        /// 绑定的命令
        /// </summary>
        public RelayCommand<string> CommandBtn { get; set; }


        /// <summary>
        /// 表格名称
        /// </summary>
        public ObservableCollection<string> JTables { get; set; }

        /// <summary>
        /// 选择的表格名称
        /// </summary>
        public string JTablesSelectedItem
        {
            get { return _JTablesSelectedItem; }
            set
            {
                _JTablesSelectedItem = value;
                RaisePropertyChanged("JTablesSelectedItem");
            }
        }
        /// <summary>
        /// 公式编号
        /// </summary>
        public string FormulaId
        {
            get { return _FormulaId; }
            set
            {
                _FormulaId = value;
                RaisePropertyChanged("FormulaId");
            }
        }
        /// <summary>
        /// 公式名称
        /// </summary>
        public string FormulaInfo
        {
            get { return _FormulaInfo; }
            set
            {
                _FormulaInfo = value;
                RaisePropertyChanged("FormulaInfo");
            }
        }

        /// <summary>
        /// 全部公式
        /// </summary>
        public bool AllFormula
        {
            get { return _allFormula; }
            set
            {
                _allFormula = value;
                RaisePropertyChanged("AllFormula");
            }
        }
        /// <summary>
        /// 建议公式
        /// </summary>
        public bool SuggestiveFormula
        {
            get { return _SuggestiveFormula; }
            set
            {
                _SuggestiveFormula = value;
                RaisePropertyChanged("SuggestiveFormula");
            }
        }

        /// <summary>
        /// Marks items runnable by their SFZDY value: a negative argument makes every item
        /// runnable, otherwise only matching items are, e.g. 2 leaves items with SFZDY 2 runnable
        /// and turns all others off.
        /// </summary>
        private static void SetFormulaCanRun(int SFZDY)
        {
            foreach (var item in JTableFormulaQueue.Instance.ModelFormulaItemCollection)
            {
                if (SFZDY < 0)
                    item.CanRun = true;
                else if (item.SFZDY == SFZDY)
                    item.CanRun = true;
                else
                    item.CanRun = false;
            }
        }

        /// <summary>
        /// 执行公式
        /// </summary>
        public bool MandatoryFormula
        {
            get { return _MandatoryFormula; }
            set
            {
                _MandatoryFormula = value;
                RaisePropertyChanged("MandatoryFormula");
            }
        }

        public ILog Loger = LogManager.GetLogger(nameof(WinFormulaListSelectedViewModel));
        public WinFormulaListSelectedViewModel()
        {
            CommandBtn = new RelayCommand<string>(ExecuteButtonCommand);


            // The first entry "全部" comes before the table names from the four name arrays, which
            // follow in the order J1, J2, j3j4j5, jb.
            JTables = new ObservableCollection<string>();
            JTables.Add("全部");
            AddTableName(Model.Commen.CommenTableName.J1);
            AddTableName(Model.Commen.CommenTableName.J2);
            AddTableName(Model.Commen.CommenTableName.j3j4j5);
            AddTableName(Model.Commen.CommenTableName.jb);
        }

        private void AddTableName(string[] tableNames)
        {
            foreach (var item in tableNames)
            {
                JTables.Add(item);
            }
        }

        /// <summary>
        /// 按钮命令得执行方法
        /// </summary>
        /// <param name="arg"></param>
        private void ExecuteButtonCommand(string arg)
        {
            Loger.Debug("按钮命令执行方法");
            Loger.Debug(arg);
            switch (arg)
            {
                case "select":
                    // Trimming is skipped for null fields; reassigning through the setters raises
                    // change notifications, so bound text boxes show the trimmed values.
                    if (this.FormulaId != null)
                    {
                        this.FormulaId = this.FormulaId.Trim();
                    }
                    if (this.FormulaInfo != null)
                    {
                        this.FormulaInfo = this.FormulaInfo.Trim();
                    }
                    break;
                case "AddCanRun":
                    AddCanRun();
                    break;
                case "RemoveCanRun":
                    RemoveCanRun();
                    break;
            }

            // This runs after the switch, so a listener sees the collection already updated;
            // arguments with no case here, such as "Close", "Ok" and "TempOk", are still
            // forwarded.
            if (StringArgCommandHandler != null)
            {
                StringArgCommandHandler(arg);
            }

        }

        /// <summary>
        /// Returns true as soon as one item in the shared collection is runnable; an empty
        /// collection gives false.
        /// </summary>
        public bool CanRun()
        {
            bool flag = false;
            foreach (var item in JTableFormulaQueue.Instance.ModelFormulaItemCollection)
            {
                if (item.CanRun == true)
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }

        /// <summary>
        /// Takes checked runnable items out of the run set and unchecks them, so a second call does
        /// nothing to them; unchecked items and non-runnable ones are left as they are.
        /// </summary>
        private void RemoveCanRun()
        {
            foreach (var item in JTableFormulaQueue.Instance.ModelFormulaItemCollection)
            {
                if (item.CanRun == true && item.Check == true)
                {
                    item.CanRun = false;
                    item.Check = false;
                }
            }
        }


        /// <summary>
        /// Mirror of RemoveCanRun: checked items that are not runnable become runnable and are
        /// unchecked.
        /// </summary>
        private void AddCanRun()
        {
            foreach (var item in JTableFormulaQueue.Instance.ModelFormulaItemCollection)
            {
                if (item.CanRun == false && item.Check == true)
                {
                    item.CanRun = true;
                    item.Check = false;
                }
            }
        }
    }



}
