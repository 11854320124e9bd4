// Stand-in for MvvmLightLibs' GalaSoft.MvvmLight.Command.RelayCommand<T>, which no registry here serves.
// Only what the view models call: the Action<T> constructor and ICommand; the work is handed on to
// CommunityToolkit.Mvvm's RelayCommand<T>.
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand<T> : ICommand
    {
        private readonly CommunityToolkit.Mvvm.Input.RelayCommand<T> command;

        public RelayCommand(Action<T> execute)
        {
            command = new CommunityToolkit.Mvvm.Input.RelayCommand<T>(execute);
        }

        public event EventHandler CanExecuteChanged
        {
            add { command.CanExecuteChanged += value; }
            remove { command.CanExecuteChanged -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return command.CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            command.Execute(parameter);
        }
    }
}
