namespace Infrastructure.DaqService.Dtos
{
    /// <summary>
    /// Credentials taken by the login command.
    /// </summary>
    public class LoginDto
    {
        public string Login { get; set; }

        public string Password { get; set; }
    }
}
