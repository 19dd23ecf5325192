using Infrastructure.DaqService.Dtos;

namespace Infrastructure.DaqService.Interfaces.ViewModels
{
    /// <summary>
    /// Login and Password are bound from the login panel. LoginCommand takes its values as a
    /// LoginDto, and Navigate takes a target name as a string.
    /// </summary>
    public interface IShellViewModel
    {
        // application title
        string Title { get; set; }

        // operator login, binded with LoginPanel
        string Login { get; set; }

        // operator password, binded with LoginPanel
        string Password { get; set; }

        /// <summary>
        /// LoginCommand invokes login procedure when LoginButton is clicked.
        /// </summary>
        ICommand<LoginDto> LoginCommand { get; }

        /// <summary>
        /// Navigate() command initiates 
        /// </summary>
        ICommand<string> Navigate { get; }
    }
}
