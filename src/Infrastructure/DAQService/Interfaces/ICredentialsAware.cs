namespace Infrastructure.DaqService.Interfaces
{
    /// <summary>
    /// credentials give access to operations based on role
    /// </summary>
    public interface ICredentialsAware
    {
        /// <summary>
        /// The levels are expected to nest as AccessLevel bits do, so admin access implies
        /// read/write access, and read/write access implies read access.
        /// </summary>
        bool HasReadAccess { get; }
        bool HasReadWriteAccess { get; }
        bool HasAdminAccess { get; }
        bool IsLogged { get; }    // returns logged condition
    }
}
