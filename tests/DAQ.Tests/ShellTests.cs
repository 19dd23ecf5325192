using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommonServiceLocator;
using CyUSB;
using Infrastructure;
using Infrastructure.Resources;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.UnityExtensions;
using Nini.Config;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace DAQ.Tests
{
    /// <summary>
    /// What loads of the shell's start and exit: the last used device kept across a restart and
    /// the upgrade check. (The shell's windows, App, the menu and the coordinators are WPF, or read
    /// Constants' brushes, and do not load here.)
    /// </summary>
    [Collection("ServiceLocator")]
    public class ShellTests
    {
        // As the bootstrapper registers them: one event aggregator and the registries as
        // singletons of the container the service locator answers from.
        private static UnityContainer Start()
        {
            UnityContainer container = new UnityContainer();
            container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            container.RegisterType<DeviceInfoRegistry>(new ContainerControlledLifetimeManager());
            container.RegisterType<CoordinatorRegistry>(new ContainerControlledLifetimeManager());
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
            return container;
        }

        // An own device whose EEPROM info block names it and gives its serial (see DeviceInfoTests).
        private static CyUSBDevice OwnDevice(byte usbAddress, string name, string serial)
        {
            List<byte> block = new List<byte>(new byte[24]);
            foreach (string f in new[] { name, "2.0", serial, "", "", "", "", "", "", "" })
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
        public void LastUsedDeviceIsSavedOnExitAndFoundAgainAtTheNextStart()
        {
            string ini = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            CyUSBDevice dev = OwnDevice(9, "LogicDAQ", "0042");
            CyUSBDevice again = OwnDevice(9, "LogicDAQ", "0042");
            USBDeviceList.Attach(dev);
            try
            {
                // The ini file as the bootstrapper makes it for a first start.
                IniConfigSource created = new IniConfigSource();
                created.AddConfig(Constants.IniGlobalSectionName);
                created.Save(ini);

                // A workspace of the device records it in the registry; on exit the registry is
                // shut down first and its record then written to the ShellView section.
                DeviceInfoRegistry registry = Start().Resolve<DeviceInfoRegistry>();
                DeviceInfo used = Assert.Single(registry, d => d.DAQDevice == dev);
                registry.LastUsedDeviceName = used.Name;
                registry.LastUsedDeviceSerial = used.Serial;
                registry.LastUsedDeviceMode = (int)DeviceModeType.dmtBasicAx0Dx32Rx1;
                registry.LastUsedDeviceModeIndex = 0;
                registry.ShutDown();
                IniConfigSource atExit = new IniConfigSource(ini);
                IConfig shell = atExit.Configs[Constants.IniGlobalSectionName];
                shell.Set(Constants.IniLastUsedDeviceName, registry.LastUsedDeviceName);
                shell.Set(Constants.IniLastUsedDeviceSerial, registry.LastUsedDeviceSerial);
                shell.Set(Constants.IniLastUsedDeviceMode, registry.LastUsedDeviceMode);
                shell.Set(Constants.IniLastUsedDeviceModeIndex, registry.LastUsedDeviceModeIndex);
                atExit.Save();

                // The next start finds the device anew, reads the record back and picks the device
                // by name and serial.
                USBDeviceList.Detach(dev);
                USBDeviceList.Attach(again);
                IConfig read = new IniConfigSource(ini).Configs[Constants.IniGlobalSectionName];
                DeviceInfoRegistry next = Start().Resolve<DeviceInfoRegistry>();
                DeviceInfo found = Assert.Single(next, d => d.Name == read.GetString(Constants.IniLastUsedDeviceName, "") &&
                                                            d.Serial == read.GetString(Constants.IniLastUsedDeviceSerial, ""));
                Assert.Same(again, found.DAQDevice);
                Assert.Equal((int)DeviceModeType.dmtBasicAx0Dx32Rx1, read.GetInt(Constants.IniLastUsedDeviceMode, -1));
                Assert.Equal(0, read.GetInt(Constants.IniLastUsedDeviceModeIndex, -1));
                next.ShutDown();
            }
            finally
            {
                USBDeviceList.Detach(dev);
                USBDeviceList.Detach(again);
                File.Delete(ini);
            }
        }

        [Fact]
        public void NoUpgradeFileUnlocksTheDevice()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Constants.CommonUpgradeExtension);

            UpgradeDevice missing = new UpgradeDevice("0042", file);
            Assert.False(missing.IsValid);
            Assert.Equal(Strings.UpgradeMessageNoFileFound, missing.Message);

            try
            {
                File.WriteAllBytes(file, new byte[100]);
                UpgradeDevice shortFile = new UpgradeDevice("0042", file);
                Assert.False(shortFile.IsValid);
                Assert.Equal(Strings.UpgradeMessageWrongFileFormat, shortFile.Message);

                // A buffer of the upgrade length still cannot be verified, so nothing is taken
                // from it.
                File.WriteAllBytes(file, Enumerable.Range(0, Constants.UpgradeBufferLength).Select(i => (byte)i).ToArray());
                UpgradeDevice full = new UpgradeDevice("0042", file);
                Assert.False(full.IsValid);
                Assert.Contains("0042", full.Message);
                Assert.Equal(new object[] { "", (byte)0, (byte)0 }, new object[] { full.DeviceName, full.Mode, full.RamSize });
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
