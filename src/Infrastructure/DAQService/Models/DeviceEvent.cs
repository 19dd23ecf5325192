/*
 * Record of one change to a device. The constructor stores the device, the author and the action
 * as given, with no null checks. It stamps the time and picks the description text from the
 * action.
 */
using System;
using System.Runtime.Serialization;

using Infrastructure.Resources;

namespace Infrastructure.DaqService.Models
{
    /// <summary>
    /// Event logged when a user adds, edits or deactivates a device.
    /// </summary>
    [DataContract]
    public class DeviceEvent : Event
    {
        public DeviceEvent(Device device, User author, DeviceEventAction action)
        {
            Device = device;
            Author = author;
            Action = action;
            // DateTime.Now is the local time, not UTC.
            Time = DateTime.Now;
            // An action outside these three cases leaves Description unset.
            switch (action)
            {
                case DeviceEventAction.DeviceAdded:
                    Description = Strings.DAQServiceDeviceAddedEventDescription;
                    break;
                case DeviceEventAction.DeviceEdited:
                    Description = Strings.DAQServiceDeviceEditedEventDescription;
                    break;
                case DeviceEventAction.DeviceDeactivated:
                    Description = Strings.DAQServiceDeviceDeactivatedEventDescription;
                    break;
            }
        }

        [DataMember]
        public virtual Device Device { get; set; }

        [DataMember]
        public virtual DeviceEventAction Action { get; set; }
    }
}
