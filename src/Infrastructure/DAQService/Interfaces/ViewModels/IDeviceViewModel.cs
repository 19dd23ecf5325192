using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using Infrastructure.DaqService.Attributes;
using Infrastructure.DaqService.Dtos;
using Infrastructure.DaqService.Models;

namespace Infrastructure.DaqService.Interfaces.ViewModels
{
    /// <summary>
    /// Every command carries AccessCheck(ReadWrite), so a Read-only user can view data but cannot
    /// run these commands.
    /// </summary>
    public interface IDeviceViewModel
    {
        IEnumerable<Event> Events { get; }

        /// <summary>
        /// searchPattern Is pattern for searched device serial number.
        /// </summary>
        KeyPattern SearchPattern { get; set; }

        /// <summary>
        /// DTO for reading DeviceDto values
        /// </summary>
        DeviceDto ReadDeviceDto { get; }

        /// <summary>
        /// DTO for providing DeviceDto values
        /// </summary>
        DeviceDto WriteDeviceDto { get; }

        /// <summary>
        /// FoundDevices provides list of searched devices
        /// </summary>
        IList<Device> FoundDevices { get;  }

        /// <summary>
        /// FoundDevicesNum counts the current search results, while AllDevicesNum covers every
        /// device.
        /// </summary>
        int FoundDevicesNum { get; }

        int AllDevicesNum { get; }

        /// <summary>
        /// SelectedDevice provides selected device from search results. 
        /// </summary>
        Device SelectedDevice { get; set; }

        #region Commands

        [AccessCheck(AccessLevel.ReadWrite)]
        ICommand DeactivateCommand { get; }

        /// <summary>
        /// Loads devices with connected status, provides list of connected devices.
        /// </summary>
        [AccessCheck(AccessLevel.ReadWrite)]
        ICommand<IList<Device>> LoadConnectedDevicesData { get; }

        /// <summary>
        /// Takes the DTO whose values are stored as a new device.
        /// </summary>
        [AccessCheck(AccessLevel.ReadWrite)]
        ICommand<DeviceDto> SaveNew { get; }

        /// <summary>
        /// Device editing takes place in UserViewModel. In order to handle
        /// editing operation we need to pass RwDevicesDto removing constrain 
        /// that all device editing operations have access to DBViewModel.
        /// </summary>
        [AccessCheck(AccessLevel.ReadWrite)]
        ICommand<RwDevicesDto> LoadFromUserViewModel { get; }
        
        /// <summary>
        /// Search runs search process i search pattern specified in DeviceDto
        /// </summary>
        [AccessCheck(AccessLevel.ReadWrite)]
        ICommand Search { get; }

        /// <summary>
        /// Takes the same RwDevicesDto type as LoadFromUserViewModel, so edits started in either
        /// place pass the same data.
        /// </summary>
        [AccessCheck(AccessLevel.ReadWrite)]
        ICommand<RwDevicesDto> ModifyDeviceData { get; }
        #endregion
    }
}
