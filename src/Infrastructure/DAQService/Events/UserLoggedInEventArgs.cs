/*
 * Carries whether a user is logged in; only the constructor sets it.
 */
namespace Infrastructure.DaqService.Events
{
    public class UserLoggedInEventArgs
    {
        public UserLoggedInEventArgs(bool isLogged)
        {
            IsLogged = isLogged;
        }

        public bool IsLogged { get; private set; }
    }
}
