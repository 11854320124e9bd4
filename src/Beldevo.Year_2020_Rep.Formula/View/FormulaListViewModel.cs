/*
 * Backs a paged, sortable list of formula items taken from
 * JTableFormulaManager.ModelFormulaItemCollection. The collection is narrowed by data source type
 * (SFZDY), an optional CanRun flag, and, when a WinFormulaListSelectedViewModel is attached, by
 * its search fields. Load stores the filter inputs and calls LoadData, which runs on a background
 * task: it filters, sorts by reflection on SortMemberPath, copies one page into a new ItemsSource
 * and records the total in ItemsSourceCount. Changing PageIndex or clicking a column header
 * reloads through the same path. String commands from the view lead to delete, XML export and
 * import, and an Excel export that runs on its own thread.
 */
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.CustomControl;
using Beldevo.Year_2020_Rep.Formula.FormulaView.ViewModel;
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.Formula.View.ViewModel;
using Beldevo.Year_2020_Rep.JTableLib;
using Beldevo.Year_2020_Rep.Unity;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Beldevo.Year_2020_Rep.Formula.View
{
    /// <summary>
    /// StringArgCommandHandler, EventCommand and SelectChangeCommand come from
    /// ViewModelBaseWithCommand; the constructor connects them to the handlers below.
    /// </summary>
    public class FormulaListViewModel : ViewModelBaseWithCommand
    {
        /// <summary>
        /// 全选标记
        /// </summary>
        private bool _SelectedAll { get; set; }
        /// <summary>
        /// 总条目数
        /// </summary>
        private int _ItemsSourceCount { get; set; }
        /// <summary>
        /// 页大小 默认为 100
        /// </summary>
        private int _PageSize { get; set; } = 100;
        /// <summary>
        /// 页码 默认为1
        /// </summary>
        private int _PageIndex { get; set; } = 1;
        /// <summary>
        /// 页码是否发生变化
        /// </summary>
        private bool PageIndexChaged { get; set; }

        /// <summary>
        /// 表格数据源
        /// </summary>
        private ObservableCollection<ModelFormulaItem> _ItemsSource { get; set; }
        /// <summary>
        /// 删除按钮是否可用
        /// </summary>
        private bool _BtnIsEnable { get; set; }
        /// <summary>
        /// 用来标记是否需要显示导入导出一致性判断
        /// </summary>
        private bool _BtnIsShow { get; set; } = true;
        /// <summary>
        /// 选中公式
        /// </summary>
        private ModelFormulaItem _SelectedItem { get; set; }
        /// <summary>
        /// 排序列名
        /// </summary>
        private string _SortMemberPath { get; set; }
        /// <summary>
        /// 排序方向
        /// </summary>
        private ListSortDirection? _SortMemberDirection { get; set; }
        /// <summary>
        /// 加载中遮罩 标记
        /// </summary>
        private bool _LoadingVisible { get; set; }
        /// <summary>
        /// 当前数据源类型
        /// </summary>
        private int SFZDY { get; set; } = 1;
        /// <summary>
        /// 查询到可以 运行的条目
        /// </summary>
        private bool? CanRun { get; set; } = null;
        /// <summary>
        /// 当前加载任务
        /// </summary>
        private Task LoadDataTask { get; set; }
        /// <summary>
        /// 父级 弹出框
        /// </summary>
        public UserControl LinkedUserControl { get; set; }
        /// <summary>
        /// 父级 弹出框 需要传过来 此弹出窗口 绑定修改的属性值
        /// </summary>
        private WinFormulaListSelectedViewModel WinFormulaListSelectedViewModel { get; set; }
        /// <summary>
        /// Source of every list, export and delete here; the constructor creates it, and its
        /// ModelFormulaItemCollection is read again on each load instead of being cached.
        /// </summary>
        public JTableFormulaManagerBase JTableFormulaManager { get; set; }
        /// <summary>
        /// Checking or unchecking applies only to the rows now in ItemsSource, so rows on other
        /// pages keep their own Check values.
        /// </summary>
        public bool SelectedAll
        {
            get { return _SelectedAll; }
            set
            {
                _SelectedAll = value;
                RaisePropertyChanged("SelectedAll");
                SelectedAllChanged();
            }
        }
        /// <summary>
        /// Holds the count of all filtered items for the pager, not the number of rows on the
        /// current page.
        /// </summary>
        public int ItemsSourceCount
        {
            get
            {
                return _ItemsSourceCount;
            }
            set
            {
                _ItemsSourceCount = value;
                RaisePropertyChanged("ItemsSourceCount");
            }
        }
        /// <summary>
        /// Setting this does not reload; a new size is only used at the next LoadData.
        /// </summary>
        public int PageSize
        {
            get { return _PageSize; }
            set
            {
                _PageSize = value;
                RaisePropertyChanged("PageSize");
            }
        }
        public int PageIndex
        {
            get { return _PageIndex; }
            set
            {
                // Reload only on a real change: going from page 3 to page 3 does nothing, while
                // going from 3 to 4 sets the flag and calls LoadData.
                PageIndexChaged = false;
                PageIndexChaged = !(_PageIndex == value);
                _PageIndex = value;
                /// 非导入公式 才记录页面信息
                if (SFZDY == 1)
                {
                    // Static, so the value is shared by every instance and survives this one; it
                    // is written only while SFZDY is 1.
                    LastPageIndex = _PageIndex;
                }
                RaisePropertyChanged("PageIndex");
                if (PageIndexChaged)
                {
                    // LoadData reads PageIndex when its task runs, so the new value has to be
                    // stored before this call.
                    LoadData();
                }
            }
        }

        public static int LastPageIndex { get; set; }

        public ObservableCollection<ModelFormulaItem> ItemsSource
        {
            get { return _ItemsSource; }
            set
            {
                _ItemsSource = value;
                RaisePropertyChanged("ItemsSource");
            }
        }
        public bool BtnIsEnable
        {
            get { return _BtnIsEnable; }
            set
            {
                _BtnIsEnable = value;
                /// 绑定的是删除按钮权限
                RaisePropertyChanged("BtnDeleteIsEnable");
            }
        }
        /// <summary>
        /// 用来标记是否需要显示导入导出一致性判断
        /// 这个添加到这里 默认进来为正常操作权限用户 
        /// 如果进来权限设置为 全局模式且 ，地区代码不为空
        /// 也就是县局用户进来 不显示导入导出一致性判断 
        /// </summary>
        public bool BtnIsShow
        {
            get { return _BtnIsShow; }
            set
            {
                _BtnIsShow = value;
                RaisePropertyChanged("BtnIsShow");
            }
        }
        public ModelFormulaItem SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                _SelectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Must name a public property of ModelFormulaItem, because sorting looks it up by this
        /// name through reflection.
        /// </summary>
        public string SortMemberPath
        {
            get { return _SortMemberPath; }
            set
            {
                _SortMemberPath = value;
                RaisePropertyChanged("SortMemberPath");
            }
        }

        public ListSortDirection? SortMemberDirection
        {
            get { return _SortMemberDirection; }
            set
            {
                _SortMemberDirection = value;
                RaisePropertyChanged("SortMemberDirection");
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

        public event Action<ModelFormulaItem> OnDoubleClickSelectedHandler;

        /// <summary>
        /// The empty ItemsSource is created here so SelectedAll and delete have a collection to
        /// loop over before the first load.
        /// </summary>
        public FormulaListViewModel()
        {
            JTableFormulaManager = new JTableFormulaManager();
            ItemsSource = new ObservableCollection<ModelFormulaItem>();

            StringArgCommandHandler += UC_JBJYListViewModel_StringArgCommandHandler;

            //处理 表格排序事件
            EventCommand = new RelayCommand<EventArgs>(EventCommandExecute);
            SelectChangeCommand = new RelayCommand<RoutedEventArgs>(SelectChangeCommandExecute);

            if (UserContext.Instance != null && UserContext.Instance.AccountRegionInfo != null && !string.IsNullOrEmpty(UserContext.Instance.AccountRegionInfo.DQDM) && UserContext.Instance.Account.Type == 0)
                BtnIsShow = false;
        }
        /// <summary>
        /// A null canRuan applies no CanRun filter; a true or false value keeps only the items
        /// whose CanRun equals it.
        /// </summary>
        public void Load(int sfzdy = 1, bool? canRuan = null)
        {
            SFZDY = sfzdy;
            CanRun = canRuan;
            LoadData();
        }
        /// <summary>
        /// for Win - JT.Formula.FormulaList 
        /// </summary>
        /// <param name="wvm"></param>
        public void Load(WinFormulaListSelectedViewModel wvm, int sfzdy, bool? canRuan)
        {
            // Kept so that each LoadData reads the panel's current search fields, not a copy taken
            // now.
            this.WinFormulaListSelectedViewModel = wvm;
            Load(sfzdy, canRuan);
        }
        public void Unload()
        {
            // Empties the visible list and releases the load task reference.
            LoadDataTaskDispose();
        }
        private void SelectedAllChanged()
        {
            ItemsSource.ForEach(item =>
            {
                item.Check = SelectedAll;
            });
        }
        private void UC_JBJYListViewModel_StringArgCommandHandler(string obj)
        {
            // Handles the command strings "delete", "output", "coverimport" and "outputExcel"; any
            // other string is ignored.
            switch (obj)
            {
                case "delete":
                    // Only the checked rows on the current page are gathered, because the loop
                    // runs over ItemsSource and not the whole collection.
                    List<ModelFormulaItem> modelFormulaExecuteLogList = new List<ModelFormulaItem>();
                    foreach (ModelFormulaItem item in ItemsSource)
                    {
                        if (item.Check)
                        {
                            modelFormulaExecuteLogList.Add(item);
                        }
                    }

                    if (modelFormulaExecuteLogList.Count == 0)
                    {
                        MessageBox.Show("请选择条目！");
                        return;
                    }

                    // Nothing is removed unless the user picks OK; Cancel leaves the list
                    // unchanged.
                    MessageBoxResult messageBoxResult = MessageBox.Show("是否删除选中的条目？", "", System.Windows.MessageBoxButton.OKCancel);
                    if (messageBoxResult == MessageBoxResult.OK)
                    {
                        try
                        {
                            // Rows leave ItemsSource in the loop before the database call, so they
                            // stay out of view even if the delete throws, until the next load.
                            // ItemsSourceCount is not changed here.
                            List<string> ids = new List<string>();
                            //删除条目
                            foreach (ModelFormulaItem modelFormulaExecuteLog in modelFormulaExecuteLogList)
                            {
                                ids.Add(modelFormulaExecuteLog.FormulaID);
                                this.ItemsSource.Remove(modelFormulaExecuteLog);
                            }
                            //删除数据库记录
                            JTableFormulaManager.DeletFormulaByIdList(ids);
                            MessageBox.Show("删除条目成功！");
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("删除条目失败！" + ex.Message);
                        }

                    }
                    break;
                case "output":
                    OutPut();
                    break;
                case "coverimport":
                    Import();
                    break;
                case "outputExcel":
                    outputExcel();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds an Excel sheet of every item of the current SFZDY, not just the visible page, on
        /// a separate thread while the loading mask shows.
        /// </summary>
        private void outputExcel()
        {
            this.LoadingVisible = true;

            // On this worker thread the loading flag is cleared after both success and failure,
            // because the final assignment sits outside the try.
            Thread t = new Thread(() =>
            {
                try
                {
                    // Each pair maps a DataTable column name to the header text handed to
                    // GemBoxExcelHelper.ExportToExcel.
                    List<string[]> excelBindHead = new List<string[]>
                    {
                        new string[] { "FormulaID", "公式编号" },
                        new string[] { "JBDM", "基表" },
                        new string[] { "Formula", "公式" },
                        new string[] { "ErrorInfo", "校验信息" },
                        new string[] { "FType", "类型" },
                        new string[] { "IntermediateResult", "中间结果" },
                    };
                    // Despite its name, this list is used as a keep list: every DataTable column
                    // whose name is not in it is removed below, leaving these five columns before
                    // IntermediateResult is added.
                    string[] excludeFiledList = new string[] { "FormulaID", "JBDM", "Formula", "ErrorInfo", "FType" };
                    if (JTableFormulaManager.ModelFormulaItemCollection != null && JTableFormulaManager.ModelFormulaItemCollection.Any())
                    {
                        // Only the SFZDY filter applies; CanRun and the panel search used by
                        // LoadData are not applied to the export.
                        IEnumerable<ModelFormulaItem> tempList = JTableFormulaManager.ModelFormulaItemCollection.Where(f => f.SFZDY == SFZDY);
                        /// 这两步不能缺 五个导出界面 这个界面表格头没有设置默认排序
                        /// 先默认当做 按公式编号排 等字段有变化 或 设置了 默认排序
                        /// 到时候 看怎么调整
                        if (SortMemberPath == null)
                        {
                            SortMemberPath = "FormulaID";
                        }
                        if (!SortMemberDirection.HasValue)
                        {
                            SortMemberDirection = ListSortDirection.Ascending;
                        }

                        if (SortMemberDirection == ListSortDirection.Ascending)
                        {
                            // OrderBy is deferred, so the reflection lookup runs at ToList. A
                            // SortMemberPath that matches no property makes GetProperty return
                            // null and the sort throw, which lands in the catch below.
                            tempList = tempList.OrderBy(f => f.GetType().GetProperty(SortMemberPath).GetValue(f, null));
                        }
                        else
                        {
                            tempList = tempList.OrderByDescending(f => f.GetType().GetProperty(SortMemberPath).GetValue(f, null));
                        }
                        List<ModelFormulaItem> allList = tempList.ToList();
                        DataTable dt = DataTableIListConverter.ToDataTable(allList, excludeFiledList);

                        List<DataColumn> removeColumnList = new List<DataColumn>();
                        foreach (DataColumn column in dt.Columns)
                        {
                            if (!excludeFiledList.Contains(column.ColumnName))
                            {
                                removeColumnList.Add(column);
                            }
                        }
                        foreach (DataColumn column in removeColumnList)
                        {
                            dt.Columns.Remove(column);
                        }
                        // Added after the removals, so it becomes the last column, after the five
                        // kept ones.
                        dt.Columns.Add("IntermediateResult");

                        foreach (DataRow row in dt.Rows)
                        {
                            // Matches the first column's value against FormulaID with a linear
                            // search, so each row scans allList once.
                            var item = allList.Find(f => f.FormulaID == row[0].ToString());
                            if (item != null && item.IntermediateResultsList != null && item.IntermediateResultsList.Count > 0)
                            {
                                List<string> results = new List<string>();
                                item.IntermediateResultsList.ForEach(result =>
                                {
                                    results.Add(result.Formula);
                                });
                                // Joins the Formula text of each intermediate result, e.g. two
                                // results "A+B" and "C" give "[A+B, C]"; rows with none leave the
                                // cell empty.
                                row["IntermediateResult"] = $"[{string.Join(", ", results)}]";
                            }
                            // Treats the fifth column as FType: "1" becomes 强制 and every other
                            // value, including empty, becomes 提示.
                            if (row[4].ToString() == "1")
                            {
                                row[4] = "强制";
                            }
                            else
                            {
                                row[4] = "提示";
                            }
                        }
                        // The success message is posted through LinkedUserControl.Dispatcher so it
                        // opens on the UI thread with the owning window as parent, which needs
                        // LinkedUserControl to be set. A false return shows nothing.
                        if (GemBoxExcelHelper.ExportToExcel(dt, "校验公式", excelBindHead))
                        {
                            LinkedUserControl.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                Window win = Window.GetWindow(LinkedUserControl);
                                MessageBox.Show(win, "导出成功", "提示");
                            }), null);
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
                this.LoadingVisible = false;
            });
            t.Start();
        }
        private void Import()
        {
            // Picks one .xml file; cancelling the dialog returns without importing.
            OpenFileDialog ofd = new OpenFileDialog
            {
                DefaultExt = ".xml",
                Filter = "(.xml)|*.xml"
            };
            bool? inputDialog = ofd.ShowDialog();
            if (inputDialog == true)
            {
                string filePath = ofd.FileName;
                try
                {
                    JTableFormulaManager.Import(filePath, SFZDY);
                    // Reloads with only SFZDY, so CanRun goes back to null and the CanRun filter
                    // is dropped after an import; an attached search panel still applies.
                    Load(SFZDY);
                    MessageBox.Show("导入成功！");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("导入失败！原因：" + ex.Message);
                }
            }
        }

        private void OutPut()
        {
            SaveFileDialog sFileDialog = new SaveFileDialog
            {
                FileName = "Formula",
                DefaultExt = ".xml",
                Filter = "(.xml)|*.xml"
            };
            bool? outputDialog = sFileDialog.ShowDialog();
            if (outputDialog == true)
            {
                string filePath = sFileDialog.FileName;
                try
                {
                    // Writes the items of the current SFZDY to the chosen .xml file through the
                    // manager.
                    JTableFormulaManager.OutPut(filePath, SFZDY);
                    MessageBox.Show("导出成功！");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("导出失败！原因：" + ex.Message);
                }
            }
        }
        private void SelectChangeCommandExecute(RoutedEventArgs evt)
        {
            // Expects the event to come from a DataGridRow whose Item is a ModelFormulaItem; the
            // row's Check value is flipped on each call.
            ModelFormulaItem item = (evt.OriginalSource as DataGridRow).Item as ModelFormulaItem;
            item.Check = !item.Check;
        }
        private void EventCommandExecute(EventArgs e)
        {
            //排序事件
            if (e is DataGridSortingEventArgs)
            {
                DataGridSortingEventArgs evt = e as DataGridSortingEventArgs;
                if (evt != null)
                {
                    // Marking the event handled stops the DataGrid's own sort, so the order comes
                    // only from LoadData over the full filtered set and not from the rows of one
                    // page.
                    evt.Handled = true;

                    // Cycles the direction: no direction or descending becomes ascending, and
                    // ascending becomes descending.
                    if (evt.Column.SortDirection == null || evt.Column.SortDirection == ListSortDirection.Descending)
                    {
                        evt.Column.SortDirection = ListSortDirection.Ascending;
                    }
                    else
                    {
                        evt.Column.SortDirection = ListSortDirection.Descending;
                    }
                    SortMemberDirection = evt.Column.SortDirection;
                    SortMemberPath = evt.Column.SortMemberPath;


                    // Reloads on the current PageIndex, so the user stays on the same page number
                    // under the new order.
                    LoadData();
                }
            }
        }
        /// <summary>
        /// Filters, sorts and pages on a background task; the loading mask is raised first and
        /// cleared when the task ends.
        /// </summary>
        private void LoadData()
        {
            // SFZDY is copied now so the filter uses the value at call time; PageIndex, PageSize,
            // CanRun, sort and panel fields are read later, when the task runs.
            var v_sfzdy = SFZDY;
            this.LoadingVisible = true;
            // Clears the visible rows and drops the reference to the previous task before starting
            // a new one.
            LoadDataTaskDispose();
            LoadDataTask = Task.Factory.StartNew(() =>
           {
               try
               {
                   // Zero-based first item of the page: page 3 with size 100 starts at index 200.
                   int startIndex = (PageIndex - 1) * PageSize;
                   IEnumerable<ModelFormulaItem> tempList = JTableFormulaManager.ModelFormulaItemCollection.Where(f => f.SFZDY == v_sfzdy);

                   if (CanRun != null)
                   {
                       tempList = tempList.Where(f => f.CanRun == CanRun);
                   }
                   /// 面板的搜索 
                   if (WinFormulaListSelectedViewModel != null)
                   {
                       if (!string.IsNullOrEmpty(WinFormulaListSelectedViewModel.JTablesSelectedItem) && WinFormulaListSelectedViewModel.JTablesSelectedItem != "全部")
                       {
                           // An empty choice or the "全部" entry leaves JBDM unfiltered; any other
                           // value keeps items whose JBDM contains it.
                           tempList = tempList.Where(f => f.JBDM.Contains(WinFormulaListSelectedViewModel.JTablesSelectedItem));
                       }
                       
                       if (!string.IsNullOrEmpty(WinFormulaListSelectedViewModel.FormulaId))
                       {
                           // FormulaId must match exactly, while FormulaInfo below only has to
                           // appear inside ErrorInfo.
                           tempList = tempList.Where(f => f.FormulaID == WinFormulaListSelectedViewModel.FormulaId);
                       }
                       
                       if (!string.IsNullOrEmpty(WinFormulaListSelectedViewModel.FormulaInfo))
                       {
                           tempList = tempList.Where(f => f.ErrorInfo.Contains(WinFormulaListSelectedViewModel.FormulaInfo));
                       }
                       
                       // Both flags together keep items with FType 1 and then 2, which no item can
                       // be, so the page comes back empty.
                       if (WinFormulaListSelectedViewModel.MandatoryFormula)
                       {
                           tempList = tempList.Where(f => f.FType == 1);
                       }

                       if (WinFormulaListSelectedViewModel.SuggestiveFormula)
                       {
                           tempList = tempList.Where(f => f.FType == 2);
                       }
                   }

                   // These defaults are written back to the properties, so later sorts and exports
                   // start from FormulaID ascending.
                   if (SortMemberPath == null)
                   {
                       SortMemberPath = "FormulaID";
                   }
                   if (!SortMemberDirection.HasValue)
                   {
                       SortMemberDirection = ListSortDirection.Ascending;
                   }

                   if (SortMemberDirection == ListSortDirection.Ascending)
                   {
                       tempList = tempList.OrderBy(f => f.GetType().GetProperty(SortMemberPath).GetValue(f, null));
                   }
                   else
                   {
                       tempList = tempList.OrderByDescending(f => f.GetType().GetProperty(SortMemberPath).GetValue(f, null));
                   }

                   ObservableCollection<ModelFormulaItem> modelFormulaItems = new ObservableCollection<ModelFormulaItem>();
                   ModelFormulaItem[] formulaItem = tempList.ToArray();
                   // Copies items from startIndex up to PageIndex*PageSize, stopping early at the
                   // end: page 3, size 100 and 250 items give indices 200 to 249, so 50 rows. A
                   // page past the end gives no rows, while ItemsSourceCount still holds the
                   // total.
                   for (; startIndex < this.PageIndex * this.PageSize && startIndex < formulaItem.Length; startIndex++)
                   {
                       // Each row placed on a page is unchecked, so checks never carry over
                       // between loads.
                       formulaItem[startIndex].Check = false;
                       modelFormulaItems.Add(formulaItem[startIndex]);
                   }
                   // Assigns a new collection instead of changing the bound one, and raises change
                   // notice from the task's thread.
                   ItemsSource = modelFormulaItems;
                   ItemsSourceCount = formulaItem.Length;
               }
               catch (Exception e)
               {
                   MessageBox.Show("加载条目失败！" + e.Message);
               }
               // Runs after both success and a caught failure, so the mask is always cleared once
               // the task ends.
               this.LoadingVisible = false;
           });
        }
        /// <summary>
        /// Empties ItemsSource on every call, including the call from LoadData.
        /// </summary>
        private void LoadDataTaskDispose()
        {
            ItemsSource = new ObservableCollection<ModelFormulaItem>();
            if (LoadDataTask != null)
            {
                // Task.Dispose is only called on a finished task; a task still running is neither
                // disposed nor stopped and still assigns ItemsSource when it ends.
                if (LoadDataTask.IsCompleted || LoadDataTask.IsCanceled || LoadDataTask.IsFaulted)
                {
                    LoadDataTask.Dispose();
                }
                LoadDataTask = null;
            }
        }
    }
}
