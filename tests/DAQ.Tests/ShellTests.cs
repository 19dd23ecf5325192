using System;
using System.IO;
using System.Linq;
using Infrastructure;
using Infrastructure.Resources;
using Xunit;

namespace DAQ.Tests
{
    /// <summary>
    /// What loads of the shell's start: the upgrade check. (The shell's windows, App, the menu and
    /// the coordinators are WPF, or read Constants' brushes, and do not load here.)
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
    }
}
