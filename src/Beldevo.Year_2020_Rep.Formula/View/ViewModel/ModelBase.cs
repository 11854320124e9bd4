/*
 * Base for bindable classes: RaisePropertyChanged tells every PropertyChanged subscriber which
 * property changed.
 */
using System.ComponentModel;
namespace Beldevo.Year_2020_Rep.Formula.View.ViewModel
{
    /// <summary>
    /// Model基类
    /// </summary>
    public class ModelBase:INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 通知绑定的变化
        /// </summary>
        /// <param name="propertyName"></param>
        public void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
