/*
 * Adds CanExecute and Execute overloads typed by T to the object-based WPF ICommand.
 */
using System.Windows.Input;

namespace Infrastructure.DaqService.Interfaces
{
    public interface ICommand<T> : ICommand
    {
        bool CanExecute(T parameter);

        void Execute(T parameter);
    }
}
