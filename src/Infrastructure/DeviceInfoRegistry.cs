using System;
using System.Collections;
using System.Collections.Generic;
using CommonServiceLocator;
using CyUSB;
using Infrastructure.Events;
using Microsoft.Practices.Prism.Events;

namespace Infrastructure
{
    /// <summary>
    /// The connected devices: one DeviceInfo per CyUSB device, listed when the registry is made
    /// and kept up to date on attach and removal, which it publishes as DeviceInfoAttached and
    /// DeviceInfoRemoved. Demo devices are not listed here: MainArenaViewModel builds them from
    /// the DeviceModuleRegistry.
    /// </summary>
    public class DeviceInfoRegistry : IEnumerable<DeviceInfo>
    {
        private readonly List<DeviceInfo> registry;
        private readonly IEventAggregator eventAggregator;
        private USBDeviceList usbDevices;

        public DeviceInfoRegistry()
        {
            // -1 and "" are the values App.OnExit treats as no last used device.
            LastUsedDeviceName = "";
            LastUsedDeviceSerial = "";
            LastUsedDeviceMode = -1;
            LastUsedDeviceModeIndex = -1;

            registry = new List<DeviceInfo>();
            eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

            // The devices present at start are listed without an event: the main arena reads the
            // registry when it builds its production list.
            usbDevices = new USBDeviceList(CyConst.DEVICES_CYUSB);
            AddNewDevices();
            usbDevices.DeviceAttached += UsbDevices_DeviceAttached;
            usbDevices.DeviceRemoved += UsbDevices_DeviceRemoved;
        }

        /// <summary>
        /// Set by the coordinator of a connected device; App.OnExit saves them to the ini file.
        /// </summary>
        public string LastUsedDeviceName { get; set; }

        public string LastUsedDeviceSerial { get; set; }

        public int LastUsedDeviceMode { get; set; }

        public int LastUsedDeviceModeIndex { get; set; }

        /// <summary>
        /// Stops following the USB devices and unlinks their modules, which resets a loaded FPGA.
        /// The last used values stay readable.
        /// </summary>
        public void ShutDown()
        {
            if (usbDevices != null)
            {
                usbDevices.DeviceAttached -= UsbDevices_DeviceAttached;
                usbDevices.DeviceRemoved -= UsbDevices_DeviceRemoved;
                usbDevices.Dispose();
                usbDevices = null;
            }
            foreach (DeviceInfo di in this)
            {
                di.DeviceModule = null;
            }
        }

        private void UsbDevices_DeviceAttached(object sender, EventArgs e)
        {
            foreach (DeviceInfo di in AddNewDevices())
            {
                eventAggregator.GetEvent<DeviceInfoAttached>().Publish(di);
            }
        }

        // The entries whose device has left the list are dropped; the event's arguments are not
        // relied on to name the removed device.
        private void UsbDevices_DeviceRemoved(object sender, EventArgs e)
        {
            List<USBDevice> listed = new List<USBDevice>(usbDevices);
            foreach (DeviceInfo di in registry.FindAll(d => !listed.Contains(d.DAQDevice)))
            {
                registry.Remove(di);
                eventAggregator.GetEvent<DeviceInfoRemoved>().Publish(di);
            }
        }

        // Creating a DeviceInfo reads the device's EEPROM info block.
        private List<DeviceInfo> AddNewDevices()
        {
            List<DeviceInfo> added = new List<DeviceInfo>();
            foreach (USBDevice dev in usbDevices)
            {
                CyUSBDevice cydev = dev as CyUSBDevice;
                if (cydev != null && !registry.Exists(d => d.DAQDevice == cydev))
                {
                    DeviceInfo di = new DeviceInfo(cydev);
                    registry.Add(di);
                    added.Add(di);
                }
            }
            return added;
        }

        public IEnumerator<DeviceInfo> GetEnumerator()
        {
            return registry.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
