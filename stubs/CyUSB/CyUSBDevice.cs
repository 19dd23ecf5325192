// Stand-in for the Cypress CyUSB library, written from this program's callers; it attaches no
// real device. A device exists only when a test creates one (and lists only once the test
// attaches it with USBDeviceList.Attach); its descriptor values are those the test gives.
using System;

namespace CyUSB
{
    public class USBDevice
    {
        public ushort VendorID { get; set; }
        public ushort ProductID { get; set; }
        public byte USBAddress { get; set; }
        public string Manufacturer { get; set; }
        public string Product { get; set; }

        // False once the test has detached the device: its transfers then fail.
        internal volatile bool Connected = true;

        internal USBDevice(ushort vendorId, ushort productId)
        {
            VendorID = vendorId;
            ProductID = productId;
            Manufacturer = "";
            Product = "";
        }
    }

    public class CyUSBDevice : USBDevice
    {
        /// <summary>Test-facing: a device with a control endpoint and the bulk endpoints the
        /// program uses, EP2 OUT (0x02) and EP6 IN (0x86).</summary>
        public CyUSBDevice(ushort vendorId, ushort productId)
            : base(vendorId, productId)
        {
            ControlEndPt = new CyControlEndPoint(this);
            EndPoints = new CyUSBEndPoint[] { ControlEndPt, new CyBulkEndPoint(this, 0x02), new CyBulkEndPoint(this, 0x86) };
        }

        public CyControlEndPoint ControlEndPt { get; private set; }
        /// <summary>The control endpoint first, then the bulk endpoints.</summary>
        public CyUSBEndPoint[] EndPoints { get; private set; }

        /// <summary>The endpoint at that address, or null.</summary>
        public CyUSBEndPoint EndPointOf(byte address)
        {
            foreach (CyUSBEndPoint ep in EndPoints)
                if (ep.Address == address) return ep;
            return null;
        }

        public void GetDeviceDescriptor(ref USB_DEVICE_DESCRIPTOR descr)
        {
            descr.idVendor = VendorID;
            descr.idProduct = ProductID;
            // No serial number string.
            descr.iSerialNumber = 0;
        }
    }
}
