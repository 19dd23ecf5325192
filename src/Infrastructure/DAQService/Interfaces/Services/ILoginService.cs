using Infrastructure.DaqService.Models;


namespace Infrastructure.DaqService.Interfaces.Services
{
    public interface ILoginService
    {
        /// <summary>
        /// Logs user in and gets user's details.
        /// </summary>
        /// <param name="login"></param>
        /// <param name="pass"></param>
        void LogUser(string login, string pass);

        /// <summary>
        /// Holds the details fetched by the last LogUser call.
        /// </summary>
        User User { get; }
    }
}
