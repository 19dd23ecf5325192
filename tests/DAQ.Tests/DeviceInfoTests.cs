using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonServiceLocator;
using CyUSB;
using Infrastructure;
using Infrastructure.Events;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.UnityExtensions;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace DAQ.Tests
{
    [Collection("ServiceLocator")]
    public class DeviceInfoTests
    {
        // An own device (VID 0x1781) whose EEPROM holds the info block at 0x5000: an 8-byte header
        // (total size, total size + 323, both little-endian), 16 config bytes (byte 0: mode in the
        // high nibble, RAM size in the low 2 bits), then each field as a big-endian 2-byte length
        // and its UTF-8 bytes. The device answers the 128-byte reads from the 2K info area.
        private static CyUSBDevice OwnDevice(byte usbAddress, byte config0, params string[] fields)
        {
            List<byte> block = new List<byte>(new byte[8]);
            block.Add(config0);
            block.AddRange(new byte[15]);
            foreach (string f in fields)
            {
                byte[] b = Encoding.UTF8.GetBytes(f);
                block.Add((byte)(b.Length >> 8));
                block.Add((byte)b.Length);
                block.AddRange(b);
            }
            byte[] eeprom = new byte[0x800];
            block.CopyTo(eeprom);
            BitConverter.GetBytes(block.Count).CopyTo(eeprom, 0);
            BitConverter.GetBytes(block.Count + 323).CopyTo(eeprom, 4);

            CyUSBDevice dev = new CyUSBDevice(0x1781, 0x0F00) { USBAddress = usbAddress };
            dev.ControlEndPt.Queue(eeprom);
            return dev;
        }

        [Fact]
        public void DeviceInfoReadsTheEepromInfoBlock()
        {
            CyUSBDevice dev = OwnDevice(7, 0x32, "LogicDAQ", "2.1", "0203", "Vendor", "2024-05-01",
                                        "Firma", "Ulica 1", "Łódź", "Polska", "extra");

            DeviceInfo di = new DeviceInfo(dev);

            Assert.Equal(new[] { "LogicDAQ", "2.1", "0203", "Vendor", "2024-05-01", "Firma", "Ulica 1", "Łódź", "Polska", "extra" },
                         new[] { di.Name, di.Version, di.Serial, di.Manufacturer1, di.Date, di.CustomerInfoCompany,
                                 di.CustomerInfoAddress, di.CustomerInfoCity, di.CustomerInfoCountry, di.ExtraInfo });
            Assert.Equal(3, di.Mode);
            Assert.Equal(2, di.RamSize);
            Assert.True(di.IsOwnDevice);
            Assert.Equal("LogicDAQ(#0203)", di.FriendlyID);
            Assert.Equal("B.7", di.ID);
            // The block (100 bytes here) is read as vendor request 0xA2 from 0x5000, one 128-byte
            // chunk per started 128 bytes.
            CyTransfer read = Assert.Single(dev.ControlEndPt.Transfers);
            Assert.Equal(new object[] { CyConst.REQ_VENDOR, (byte)0xA2, (ushort)0x5000, 128 },
                         new object[] { read.ReqType, read.ReqCode, read.Value, read.Data.Length });
        }

        [Fact]
        public void RegistryListsTheConnectedDevicesAndFollowsAttachAndRemoval()
        {
            // As the bootstrapper does: one event aggregator in the Unity container, the service
            // locator over it, the registry a singleton resolved from it.
            UnityContainer container = new UnityContainer();
            container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            container.RegisterType<DeviceInfoRegistry>(new ContainerControlledLifetimeManager());
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
            CyUSBDevice first = OwnDevice(3, 0x00, "LogicDAQ", "2.0", "0001", "", "", "", "", "", "", "");
            CyUSBDevice second = OwnDevice(4, 0x00, "VibroDAQ", "1.0", "0002", "", "", "", "", "", "", "");
            // Only this test's devices are counted: the device list is shared by all tests.
            IEventAggregator events = container.Resolve<IEventAggregator>();
            List<DeviceInfo> attached = new List<DeviceInfo>(), removed = new List<DeviceInfo>();
            Action<object> keep(List<DeviceInfo> into) => o =>
            {
                DeviceInfo d = (DeviceInfo)o;
                if (d.DAQDevice == first || d.DAQDevice == second) into.Add(d);
            };
            events.GetEvent<DeviceInfoAttached>().Subscribe(keep(attached), true);
            events.GetEvent<DeviceInfoRemoved>().Subscribe(keep(removed), true);

            USBDeviceList.Attach(first);
            try
            {
                DeviceInfoRegistry registry = container.Resolve<DeviceInfoRegistry>();
                DeviceInfo firstInfo = Assert.Single(registry, d => d.DAQDevice == first);
                Assert.Equal("LogicDAQ(#0001)", firstInfo.FriendlyID);
                Assert.Empty(attached);

                USBDeviceList.Attach(second);
                DeviceInfo secondInfo = Assert.Single(registry, d => d.DAQDevice == second);
                Assert.Equal("VibroDAQ", secondInfo.Name);
                Assert.Same(secondInfo, Assert.Single(attached));

                USBDeviceList.Detach(first);
                Assert.Same(firstInfo, Assert.Single(removed));
                Assert.DoesNotContain(firstInfo, registry);
                Assert.Contains(secondInfo, registry);
                registry.ShutDown();
            }
            finally
            {
                USBDeviceList.Detach(first);
                USBDeviceList.Detach(second);
            }
        }
    }
}
