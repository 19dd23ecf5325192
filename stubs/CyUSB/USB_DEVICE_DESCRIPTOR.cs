// Stand-in for the Cypress CyUSB library, written from this program's callers; it attaches no
// real device. The device descriptor fields the program reads (CyUSBDevice.GetDeviceDescriptor).
namespace CyUSB
{
    public struct USB_DEVICE_DESCRIPTOR
    {
        public ushort idVendor;
        public ushort idProduct;
        public byte iSerialNumber;
    }
}
