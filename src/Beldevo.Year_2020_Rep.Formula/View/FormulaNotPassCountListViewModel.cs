/*
 * Drives a table that shows, for each runnable formula, how many units fail it. LoadData runs the
 * formulas on a background task, fills a DataTable with FormulaID, ErrorInfo and NotPassCount, and
 * publishes it through ItemsSource. The "outputExcel" command exports that table on a separate
 * thread. LoadingVisible is set before each operation and cleared when it ends.
 */
using Beldevo.Model;
using Beldevo.Year_2020_Rep.CustomControl;
using Beldevo.Year_2020_Rep.Formula.DbOperate;
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.Formula.View.ViewModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Beldevo.Year_2020_Rep.Formula.View
{
    /// <summary>
    /// 选择运行的公式的未通过单位数
    /// </summary>
    public class FormulaNotPassCountListViewModel : ViewModelBaseWithCommand
    {
        /// <summary>
        /// 表格数据源：FormulaID、ErrorInfo、NotPassCount
        /// </summary>
        private DataTable _ItemsSource { get; set; }
        /// <summary>
        /// 加载中遮罩 标记
        /// </summary>
        private bool _LoadingVisible { get; set; }
        /// <summary>
        /// The constructor sets a JTableFormulaManager here, and the runner in LoadData uses
        /// whatever manager is set.
        /// </summary>
        public JTableFormulaManagerBase JTableFormulaManager { get; set; }

        public DataTable ItemsSource
        {
            get { return _ItemsSource; }
            set
            {
                _ItemsSource = value;
                // The name raised here must match the bound property name for the view to refresh.
                RaisePropertyChanged("ItemsSource");
            }
        }
        public bool LoadingVisible
        {
            get { return _LoadingVisible; }
            set
            {
                _LoadingVisible = value;
                RaisePropertyChanged("LoadingVisible");
            }
        }

        public FormulaNotPassCountListViewModel()
        {
            JTableFormulaManager = new JTableFormulaManager();
            // String commands are routed to the handler below; "outputExcel" is the only one acted
            // on.
            StringArgCommandHandler += FormulaNotPassCountListViewModel_StringArgCommandHandler;
        }

        private void FormulaNotPassCountListViewModel_StringArgCommandHandler(string obj)
        {
            switch (obj)
            {
                case "outputExcel":
                    outputExcel();
                    break;
                default:
                    break;
            }
        }

        private void outputExcel()
        {
            this.LoadingVisible = true;

            // The export runs on its own thread, so message boxes are shown from that thread.
            Thread t = new Thread(() =>
            {
                List<string[]> excelBindHead = new List<string[]>
                {
                    new string[] { "FormulaID", "公式编号" },
                    new string[] { "ErrorInfo", "校验信息" },
                    new string[] { "NotPassCount", "未通过数" },
                };
                try
                {
                    // A null or empty table gives a message and no export.
                    if (ItemsSource != null && ItemsSource.Rows.Count > 0)
                    {
                        // Each head pair maps a column name to its Excel header; a false result
                        // shows no message.
                        if (GemBoxExcelHelper.ExportToExcel(ItemsSource, "未通过数", excelBindHead))
                        {
                            MessageBox.Show("导出成功", "提示");
                        }
                    }
                    else
                    {
                        MessageBox.Show("没有数据可以导出");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("导出失败！原因：" + ex.Message);
                }
                // The mask is cleared after success, failure or an empty table alike.
                this.LoadingVisible = false;
            });
            t.Start();
        }

        /// <summary>
        /// 在报表数据上运行选择运行的公式，每个公式一行
        /// </summary>
        public void LoadData()
        {
            this.LoadingVisible = true;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    DbFormulaRunner runner = new DbFormulaRunner { JTableFormulaManager = JTableFormulaManager };
                    DataTable dt = new DataTable();
                    dt.Columns.Add("FormulaID");
                    dt.Columns.Add("ErrorInfo");
                    dt.Columns.Add("NotPassCount", typeof(int));
                    // Only items with CanRun are included, sorted by FormulaID as text, and ToList
                    // takes a snapshot before any formula runs.
                    foreach (ModelFormulaItem item in JTableFormulaManager.ModelFormulaItemCollection.Where(f => f.CanRun).OrderBy(f => f.FormulaID).ToList())
                    {
                        // Each formula adds one row, whose count comes from
                        // DbFormulaRunner.GetNotPassCount.
                        dt.Rows.Add(item.FormulaID, item.ErrorInfo, runner.GetNotPassCount(item));
                    }
                    ItemsSource = dt;
                }
                catch (Exception e)
                {
                    // On failure ItemsSource keeps its previous table.
                    MessageBox.Show("加载条目失败！" + e.Message);
                }
                this.LoadingVisible = false;
            });
        }
    }
}
