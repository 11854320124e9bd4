/*
 * Supplies the data for choosing a table cell. On construction it reads the current year and every
 * table mapping from the JTableContext.Instance singleton and preselects the first mapping.
 * Mappings, Mapping and Year raise change notifications, so a bound view updates when any of them
 * is replaced.
 */
using Beldevo.Year_2020_Rep.Formula.View.ViewModel;
using Beldevo.Year_2020_Rep.JTableLib.Common;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Unity;
using System.Collections.ObjectModel;
using System.Linq;

namespace Beldevo.Year_2020_Rep.Formula.View
{
    public class SelectCellViewModel : ModelBase
    {
        /// <summary>
        /// 表格映射
        /// </summary>
        private ObservableCollection<ModelJTableMapping> _Mappings;
        private ModelJTableMapping _Mapping;

        private int _Year;
        public SelectCellViewModel()
        {
            InialData();
        }

        /// <summary>
        /// 表格映射集合
        /// </summary>
        public ObservableCollection<ModelJTableMapping> Mappings
        {
            get { return _Mappings; }
            set
            {
                // Replacing the whole collection notifies the view; changes inside it are reported
                // by the ObservableCollection itself.
                _Mappings = value;
                RaisePropertyChanged("Mappings");
            }
        }
        /// <summary>
        /// 当前映射;
        /// </summary>
        public ModelJTableMapping Mapping
        {
            get { return _Mapping; }
            set
            {
                _Mapping = value;
                RaisePropertyChanged("Mapping");
            }
        }

        public int Year
        {
            get { return _Year; }
            set
            {
                _Year = value;
                RaisePropertyChanged("Year");

            }
        }

        /// <summary>
        /// 初始化业务数据
        /// </summary>
        void InialData()
        {
            // This is read once in the constructor, so later changes to
            // JTableContext.Instance.Year are not picked up.
            Year = JTableContext.Instance.Year;

            //获取表格映射
            Mappings = ReporterConfigratrue.ReadAllMapping(JTableContext.Instance.JTableXMLFolder()).ToObservableCollection();
            // With no mappings, Mapping stays null.
            if (Mappings.Count > 0)
            {
                this.Mapping = Mappings.First();
            }
        }
    }
}
