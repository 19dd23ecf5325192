/*
 * Declares the User proxy repository under the "User" prefix, adding no members of its own.
 */
using Infrastructure.DaqService.Attributes;
using Infrastructure.DaqService.Models;

namespace Infrastructure.DaqService.ProxyRepositories
{
	[ProxyPrefix("User")]
	public class UserRepository : ProxyRepository<User>
	{
        public UserRepository()
        {
        }
	}
}
