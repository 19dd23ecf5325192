/*
 * Device search categories, where None is 0 and therefore the default.
 */
namespace Infrastructure.DaqService.Models
{
    public enum KeyPattern
    {
        None,
        Stock,
        Rental,
        Internal,
    }
}
