// Stand-in for the Cypress CyUSB library, written from this program's callers; it attaches no
// real device. Setup-packet constants for control transfers and the device-list mask.
namespace CyUSB
{
    public static class CyConst
    {
        // Recipient (CyControlEndPoint.Target).
        public const byte TGT_DEVICE = 0x00;

        // Request type (CyControlEndPoint.ReqType).
        public const byte REQ_VENDOR = 0x40;

        // Data stage direction (CyControlEndPoint.Direction).
        public const byte DIR_TO_DEVICE = 0x00;
        public const byte DIR_FROM_DEVICE = 0x80;

        // USBDeviceList mask: devices bound to the CyUSB driver.
        public const byte DEVICES_CYUSB = 0x01;
    }
}
