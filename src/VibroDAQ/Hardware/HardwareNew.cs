/*
 * Holds the USB link taken from the device info it is built with; only StopCapture sends anything
 * to the device, and every method returns true.
 */
using System;

namespace VibroDAQ.Hardware
{
    public class HardwareNew
    {
        Infrastructure.USBFX2 usbFX2;

        public HardwareNew(Infrastructure.DeviceInfo usedDeviceInfo)
        {
            usbFX2 = usedDeviceInfo.UsbFX2;
        }

        public bool StopCapture()
        {
            byte[] buf = new byte[1];
            // Sends request 185 with zero value and index and a one-byte buffer; the call's
            // outcome is not checked.
            usbFX2.WriteRequest((byte)185, (UInt16)0, (UInt16)0, buf);
            return true;
        }

        public bool StartCapture()
        {
            return true;
        }

        public bool ForceTrigger()
        {
            return true;
        }

        bool ReadBalanceData()
        {
            return true;
        }

        bool CaptureParameters()
        {
            return true;
        }
    }
}
