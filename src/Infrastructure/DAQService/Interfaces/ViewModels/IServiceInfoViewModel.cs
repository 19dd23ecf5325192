using System.Collections.ObjectModel;

namespace Infrastructure.DaqService.Interfaces.ViewModels
{
    public interface IServiceInfoViewModel
    {
        /// <summary>
        /// Used to decouple View from subordinated ViewModels
        /// </summary>
        DeviceInfo CurrentDeviceInfo { get; }

        // elements for devicename change form
        ObservableCollection<DeviceInfo> ProductionList { get; }
        /// <summary>
        /// The W-suffixed values feed the device name change form.
        /// </summary>
        string DeviceNameW { get; }
        string DeviceVendorW { get; } 
        string DeviceSerialW { get; }
        string DeviceDateW { get; }
        ObservableCollection<string> DeviceVersionList { get; }
        /// <summary>
        /// Selected indexes point into their matching lists. Under WPF selection, -1 means nothing
        /// is selected.
        /// </summary>
        int DeviceVersionSelectedIndex { get; }
        int DeviceRAMSelectedIndex { get; }
        ObservableCollection<string> DeviceRAMList { get; }
        int DeviceOptionsSelectedIndex { get; }
        ObservableCollection<string> DeviceOptionsList { get; }

        /// <summary>
        /// Must run again after the device changes, so that the form values follow
        /// CurrentDeviceInfo.
        /// </summary>
        void Initialize(); // Called when current device was changed
    }
}
