/*
 * User administration view model: a user list, a method and a command named for refreshing that
 * list, and a command to deactivate a user. Every member is tagged with AccessCheck at Admin
 * level.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Infrastructure.DaqService.Attributes;
using Infrastructure.DaqService.Models;

namespace Infrastructure.DaqService.Interfaces.ViewModels
{
    public interface IUsersViewModel
    {
        [AccessCheck(AccessLevel.Admin)]
        void RefreshUsersList();

        [AccessCheck(AccessLevel.Admin)]
        IList<User> Users { get; }

        [AccessCheck(AccessLevel.Admin)]
        ICommand Refresh { get; }

        [AccessCheck(AccessLevel.Admin)]
        ICommand DeactivateUser { get; }
    }
}
