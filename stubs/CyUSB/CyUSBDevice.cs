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
        public string FriendlyName { get; set; }

        /// <summary>Test-facing: iSerialNumber of the device descriptor.</summary>
        public byte SerialNumberIndex { get; set; }

        // False once the test has detached the device: its transfers then fail.
        internal volatile bool Connected = true;

        internal USBDevice(ushort vendorId, ushort productId)
        {
            VendorID = vendorId;
            ProductID = productId;
            Manufacturer = "";
            Product = "";
            FriendlyName = "";
        }
    }

    public class CyUSBDevice : USBDevice
    {
        private static readonly byte[] Fx2BulkEndPoints = { 0x02, 0x04, 0x86, 0x88 };

        /// <summary>Test-facing: a device with a control endpoint and bulk endpoints at the given
        /// addresses (bit 7 set = IN); none given means the FX2 set EP2/EP4 OUT, EP6/EP8 IN.</summary>
        public CyUSBDevice(ushort vendorId, ushort productId, params byte[] bulkEndPointAddresses)
            : base(vendorId, productId)
        {
            byte[] addrs = (bulkEndPointAddresses == null || bulkEndPointAddresses.Length == 0)
                ? Fx2BulkEndPoints : bulkEndPointAddresses;
            ControlEndPt = new CyControlEndPoint(this);
            EndPoints = new CyUSBEndPoint[addrs.Length + 1];
            EndPoints[0] = ControlEndPt;
            for (int i = 0; i < addrs.Length; i++)
            {
                var ep = new CyBulkEndPoint(this, addrs[i]);
                EndPoints[i + 1] = ep;
                if (ep.bIn && BulkInEndPt == null) BulkInEndPt = ep;
                if (!ep.bIn && BulkOutEndPt == null) BulkOutEndPt = ep;
            }
        }

        public CyControlEndPoint ControlEndPt { get; private set; }
        /// <summary>The first bulk IN endpoint (EP6, 0x86, by default).</summary>
        public CyBulkEndPoint BulkInEndPt { get; private set; }
        /// <summary>The first bulk OUT endpoint (EP2, 0x02, by default).</summary>
        public CyBulkEndPoint BulkOutEndPt { get; private set; }
        /// <summary>The control endpoint first, then the bulk endpoints.</summary>
        public CyUSBEndPoint[] EndPoints { get; private set; }
        public byte EndPointCount { get { return (byte)EndPoints.Length; } }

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
            descr.iSerialNumber = SerialNumberIndex;
        }
    }
}
