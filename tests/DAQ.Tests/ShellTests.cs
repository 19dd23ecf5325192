using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyUSB;
using Infrastructure;
using Infrastructure.Resources;
using Xunit;

namespace DAQ.Tests
{
    /// <summary>
    /// What loads of the shell's start: the upgrade check and the info block write. (The shell's
    /// windows, App, the menu and the coordinators are WPF, or read Constants' brushes, and do not
    /// load here.)
    /// </summary>
    public class ShellTests
    {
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

        [Fact]
        public void TheUpgradedInfoBlockIsWrittenWithItsProgress()
        {
            CyUSBDevice dev;
            DeviceInfo di = TestDevice.Opened("LogicDAQ", out dev);
            List<string> progress = new List<string>();

            di.WriteCyEEPROMinfo(progress.Add);

            // 5 % and 10 % before the block, then the share written after its one 128-byte chunk.
            Assert.Equal(new[] { "Writing EEPROM 5%", "Writing EEPROM 10%", "Writing EEPROM 100%" }, progress);
            Assert.Contains(dev.ControlEndPt.Written, t => t.ReqCode == 0xA2 && t.Value == 0x5000);

            // Texts whose UTF-8 bytes do not fit the 2K block are refused, and nothing is written.
            int written = dev.ControlEndPt.Written.Count;
            di.ExtraInfo = new string('Ł', DeviceInfo.MaxExtraInfoLen);
            Assert.Throws<ArgumentException>(() => di.WriteCyEEPROMinfo(progress.Add));
            Assert.Equal(written, dev.ControlEndPt.Written.Count);
        }
    }
}
