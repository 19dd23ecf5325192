using System.Globalization;
using Infrastructure.Resources;
using Xunit;

namespace DAQ.Tests
{
    public class StringsTests
    {
        [Fact]
        public void LocalizedStringsComeFromTheEmbeddedTable()
        {
            Strings.Culture = CultureInfo.InvariantCulture;
            Assert.Equal("Component versions", Strings.AboutComponentVersions);
            Assert.Equal("Hardware : \nSerial number : \nFirmware : \nFPGAs : ", Strings.AboutDeviceVersionsInfo);
            Assert.Equal("", Strings.AboutCompany);
        }
    }
}
