/*
 * Exposes a read-only Id of type T as an entity's key.
 */
namespace Infrastructure.DaqService.Interfaces.Models
{
    /// <summary>
    /// IEntityKey
    /// </summary>
    public interface IEntityKey<T>
    {
        T Id { get; }
    }
}
