// Stand-in for the Cypress CyUSB library, written from this program's callers; it attaches no
// real device. The list holds only the devices a test attached; a list that is not disposed
// follows later Attach/Detach calls and raises DeviceAttached/DeviceRemoved (on the test's
// thread, with EventArgs.Empty).
using System;
using System.Collections;
using System.Collections.Generic;

namespace CyUSB
{
    public class USBDeviceList : IEnumerable<USBDevice>, IDisposable
    {
        private static readonly object Sync = new object();
        private static readonly List<CyUSBDevice> AttachedDevices = new List<CyUSBDevice>();
        private static readonly List<USBDeviceList> LiveLists = new List<USBDeviceList>();

        private readonly List<USBDevice> devices = new List<USBDevice>();

        /// <summary>Every attached device is a CyUSB one, so the list holds them all whatever the mask.</summary>
        public USBDeviceList(byte deviceMask)
        {
            lock (Sync)
            {
                devices.AddRange(AttachedDevices);
                LiveLists.Add(this);
            }
        }

        public event EventHandler DeviceAttached;
        public event EventHandler DeviceRemoved;

        public IEnumerator<USBDevice> GetEnumerator()
        {
            USBDevice[] snapshot;
            lock (Sync) snapshot = devices.ToArray();
            return ((IEnumerable<USBDevice>)snapshot).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>Stops following Attach/Detach.</summary>
        public void Dispose()
        {
            lock (Sync) LiveLists.Remove(this);
        }

        // ---- test-facing ----

        /// <summary>Plugs the device in: new lists hold it and live lists add it and raise
        /// DeviceAttached. Its transfers work again if it was detached.</summary>
        public static void Attach(CyUSBDevice device)
        {
            if (device == null) throw new ArgumentNullException("device");
            List<USBDeviceList> notify = new List<USBDeviceList>();
            lock (Sync)
            {
                device.Connected = true;
                if (AttachedDevices.Contains(device)) return;
                AttachedDevices.Add(device);
                foreach (USBDeviceList l in LiveLists)
                {
                    l.devices.Add(device);
                    notify.Add(l);
                }
            }
            foreach (USBDeviceList l in notify)
            {
                EventHandler h = l.DeviceAttached;
                if (h != null) h(l, EventArgs.Empty);
            }
        }

        /// <summary>Unplugs the device: lists drop it and raise DeviceRemoved; its transfers fail
        /// from now on.</summary>
        public static void Detach(CyUSBDevice device)
        {
            if (device == null) throw new ArgumentNullException("device");
            List<USBDeviceList> notify = new List<USBDeviceList>();
            lock (Sync)
            {
                device.Connected = false;
                if (!AttachedDevices.Remove(device)) return;
                foreach (USBDeviceList l in LiveLists)
                    if (l.devices.Remove(device)) notify.Add(l);
            }
            foreach (USBDeviceList l in notify)
            {
                EventHandler h = l.DeviceRemoved;
                if (h != null) h(l, EventArgs.Empty);
            }
        }
    }
}
