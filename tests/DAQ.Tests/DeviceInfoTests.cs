/*
 * Checks three things. A DeviceInfo built from a device reads its info block over the control
 * endpoint. Setting HexFile and then DeviceModule sends the FPGA image out. The
 * DeviceInfoRegistry, resolved as a Unity singleton, follows USBDeviceList attaches and detaches,
 * and the shared event aggregator reports those changes. The registry test only works in a fixed
 * order: the container registrations and the service locator have to be in place before the
 * registry is resolved, and its event subscriptions come before any device is attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so replacing the process-wide
    /// ServiceLocator provider below cannot race with other tests in this collection.
    /// </summary>
    [Collection("ServiceLocator")]
    public class DeviceInfoTests
    {
        [Fact]
        public void DeviceInfoReadsTheEepromInfoBlock()
        {
            CyUSBDevice dev = TestDevice.Own(0x32, "LogicDAQ", "2.1", "0203", "Vendor", "2024-05-01",
                                             "Firma", "Ulica 1", "Łódź", "Polska", "extra");
            // The number after "B." in the ID asserted below is this address.
            dev.USBAddress = 7;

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

        /// <summary>
        /// As the shell opens a device: the hex file set, then the module, whose hardware has an
        /// FPGA; the image goes out as request 0xB3 value 2, in 64-byte chunks.
        /// </summary>
        [Fact]
        public void TheModulesHardwareLoadsTheWholeFpgaImage()
        {
            CyUSBDevice dev;
            // The out parameter hands back the device, so the assertions can inspect the transfers
            // written to its control endpoint.
            DeviceInfo di = TestDevice.Opened("LogicDAQ", out dev);
            string hex = Path.GetTempFileName();
            File.WriteAllText(hex, "0A0B0C");
            try
            {
                di.HexFile = hex;
                // The hex file is deleted right after this assignment, so the passing assertion
                // below shows the image is read while DeviceModule is being set.
                di.DeviceModule = new LogicDAQ.LogicDAQModule();
            }
            finally
            {
                File.Delete(hex);
            }
            // The three-byte image fits in one 64-byte chunk, so exactly one transfer must match.
            CyTransfer image = Assert.Single(dev.ControlEndPt.Written, t => t.ReqCode == 0xB3 && t.Value == 2);
            // Only the image's bytes are compared; the rest of the transfer's data is not checked.
            Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C }, image.Data.Take(3));
        }

        [Fact]
        public void RegistryListsTheConnectedDevicesAndFollowsAttachAndRemoval()
        {
            // As the bootstrapper does: one event aggregator in the Unity container, the service
            // locator over it, the registry a singleton resolved from it.
            UnityContainer container = new UnityContainer();
            container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            container.RegisterType<DeviceInfoRegistry>(new ContainerControlledLifetimeManager());
            // Each adapter wraps the same container, so every resolve through the locator reaches
            // the same singleton registry.
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
            CyUSBDevice first = TestDevice.Own(0x00, "LogicDAQ", "2.0", "0001", "", "", "", "", "", "", "");
            CyUSBDevice second = TestDevice.Own(0x00, "VibroDAQ", "1.0", "0002", "", "", "", "", "", "", "");
            first.USBAddress = 3;
            second.USBAddress = 4;
            // Only this test's devices are counted: the device list is shared by all tests.
            IEventAggregator events = container.Resolve<IEventAggregator>();
            List<DeviceInfo> attached = new List<DeviceInfo>(), removed = new List<DeviceInfo>();
            // Other tests' devices may be in the shared list, so the filter keeps only events
            // about this test's two devices.
            Action<object> keep(List<DeviceInfo> into) => o =>
            {
                DeviceInfo d = (DeviceInfo)o;
                if (d.DAQDevice == first || d.DAQDevice == second) into.Add(d);
            };
            // The bool asks Prism to keep a strong reference, so these closures, which nothing
            // else holds, are not collected before the events fire.
            events.GetEvent<DeviceInfoAttached>().Subscribe(keep(attached), true);
            events.GetEvent<DeviceInfoRemoved>().Subscribe(keep(removed), true);

            USBDeviceList.Attach(first);
            try
            {
                DeviceInfoRegistry registry = container.Resolve<DeviceInfoRegistry>();
                DeviceInfo firstInfo = Assert.Single(registry, d => d.DAQDevice == first);
                Assert.Equal("LogicDAQ(#0001)", firstInfo.FriendlyID);
                // The first device is attached before the registry exists; the registry lists it
                // on creation but publishes no attached event for it.
                Assert.Empty(attached);

                USBDeviceList.Attach(second);
                DeviceInfo secondInfo = Assert.Single(registry, d => d.DAQDevice == second);
                Assert.Equal("VibroDAQ", secondInfo.Name);
                Assert.Same(secondInfo, Assert.Single(attached));

                USBDeviceList.Detach(first);
                Assert.Same(firstInfo, Assert.Single(removed));
                Assert.DoesNotContain(firstInfo, registry);
                Assert.Contains(secondInfo, registry);
            }
            finally
            {
                // Detaching again in finally keeps a failed assertion from leaving these devices
                // in the list that other tests share.
                USBDeviceList.Detach(first);
                USBDeviceList.Detach(second);
            }
        }
    }
}
