/*
 * Asks the user to confirm a message and returns whether they agreed.
 */
namespace Infrastructure.DaqService.Interfaces.Services
{
    public interface IDialogService
    {
        bool PromptForConfirmation(string message);
    }
}
