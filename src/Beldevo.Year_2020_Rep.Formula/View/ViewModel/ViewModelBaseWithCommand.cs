/*
 * Gives view models ready-made relay commands that hand their parameter straight to an event.
 * StringArgCommand raises StringArgCommandHandler with its string, and RoutedEventCommand raises
 * RoutedEventCommandHandler with its RoutedEventArgs. A view binds to a command and code elsewhere
 * subscribes to the event, so the view model holds no logic of its own for these actions.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows;

namespace Beldevo.Year_2020_Rep.Formula.View.ViewModel
{
    /// <summary>
    /// 提供了带Command的View模型，支持Tab控件的开发
    /// </summary>
    public class ViewModelBaseWithCommand:ViewModelBase
    {
        #region//参数事件
        /// <summary>
        /// 参数事件
        /// </summary>
        public event Action<string> StringArgCommandHandler;
        /// <summary>
        /// 参数绑定对象
        /// </summary>
        public RelayCommand<string> StringArgCommand { get; set; }
        /// <summary>
        /// Button 事件
        /// </summary>
        public event Action<RoutedEventArgs> RoutedEventCommandHandler;
        /// <summary>
        /// 参数绑定对象
        /// </summary>
        public RelayCommand<RoutedEventArgs> RoutedEventCommand { get; set; }
        /// <summary>
        /// 把参数从一个ViewModel传到另外一个ViewModel
        /// </summary>
        /// <param name="args"></param>
        private void StringArgCommandExecute(string args)
        {
            // With no subscriber the command does nothing.
            if (StringArgCommandHandler != null) { StringArgCommandHandler(args); }
        }

        /// <summary>
        /// Button 事件
        /// </summary>
        /// <param name="args"></param>
        private void RoutedEventCommandExecute(RoutedEventArgs e)
        {
            if (RoutedEventCommandHandler != null) { RoutedEventCommandHandler(e); }
        }


        #endregion

        /// <summary>
        /// EventCommand and SelectChangeCommand are not created here; they stay null until a
        /// derived class or caller assigns them.
        /// </summary>
        private RelayCommand<EventArgs> _EventCommand;

        /// <summary>
        /// 通用事件命令
        /// </summary>
        public RelayCommand<EventArgs> EventCommand
        {
            get { return _EventCommand; }
            set
            {
                _EventCommand = value;
                RaisePropertyChanged("EventCommand");
            }
        }

        /// <summary>
        /// 选择改变命令
        /// </summary>
        public RelayCommand<RoutedEventArgs> SelectChangeCommand { get; set; }


        public ViewModelBaseWithCommand()
        {
            // Both commands are built in the constructor, so they exist before any binding reads
            // them.
            StringArgCommand = new RelayCommand<string>(StringArgCommandExecute);
            RoutedEventCommand = new RelayCommand<RoutedEventArgs>(RoutedEventCommandExecute);
        }

    }
}
