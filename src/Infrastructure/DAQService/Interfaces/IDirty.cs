namespace Infrastructure.DaqService.Interfaces
{
    /// <summary>
    /// Used to provide a way to check and handle unsaved modifications.
    /// </summary>
    public interface IDirty
    {
        /// <summary>
        /// True if modifications has occurred which are not flushed to the DB.
        /// </summary>
        bool IsDirty { get; }

        /// <summary>
        /// Supposed to be invoked when modifications occur.
        /// Cares about checking the DirtyStatus and calling OnDirtyStatusChanged
        /// </summary>
        void OnDirty();
    }
}
