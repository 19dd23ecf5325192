/*
 * Lets a command written against a typed parameter T also serve as a WPF ICommand: the object
 * overloads cast their argument to T and call the abstract typed versions, and CanExecuteChanged
 * is tied to CommandManager so WPF re-queries CanExecute on its own.
 */
using System;
using System.Windows.Input;

using Infrastructure.DaqService.Interfaces;

namespace Infrastructure.DaqService.Commands
{
    /// <summary>
    /// Base class for all WPF-supprted commands for fasten integration
    /// in the DAQ service module.
    /// </summary>
    public abstract class CommandBase<T> : ICommand<T>, System.Windows.Input.ICommand
    {
        public abstract void Execute(T parameter);
        public abstract bool CanExecute(T parameter);

        public void Execute(object parameter)
        {
            // A parameter that is not a T throws InvalidCastException here.
            Execute((T)parameter);
        }

        public bool CanExecute(object parameter)
        {
            return CanExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
