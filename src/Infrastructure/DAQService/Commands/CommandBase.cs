/*
 * Adapts WPF's ICommand to parameterless Execute and CanExecute overrides: the object parameter
 * from the caller is discarded, and change notification is delegated to CommandManager.
 */
using System;
using System.Windows.Input;

namespace Infrastructure.DaqService.Commands
{
    public abstract class CommandBase : ICommand
    {
        #region Public Methods and Operators

        public abstract void Execute();

        public abstract bool CanExecute();

        public void Execute(object parameter)
        {
            Execute();
        }

        public bool CanExecute(object parameter)
        {
            return CanExecute();
        }

        #endregion

        #region Events

        /// <summary>
        /// There is no raise method, so subscribed handlers fire only when CommandManager
        /// requeries.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        #endregion
    }
}
