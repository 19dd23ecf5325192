using System;
using System.Collections.Generic;
using System.IO;
using ComponentsWPF.ViewModels;
using CyUSB;
using Infrastructure.Interfaces;
using Xunit;
using static DAQ.Tests.TestDevice;

namespace DAQ.Tests
{
    /// <summary>
    /// The service-test reports of the hardware classes over an attached stand-in device: each
    /// names the test, its verdict and the value read back. (The shell's device messages, the
    /// about box and the status bar are WPF classes and do not load here.)
    /// </summary>
    [Collection("ServiceLocator")]
    public class MessagesTests
    {
        [Fact]
        public void VibroDAQServiceTestReportNamesTheTestItsVerdictAndTheValue()
        {
            Sensors();
            CyUSBDevice dev;
            IHardware hw = new VibroDAQ.Hardware.Hardware(Opened("VibroDAQ", out dev));
            List<string> progress = new List<string>();

            // The CPLD test writes the byte over GPIF command 0x229 and reads it back over EP6.
            dev.EndPointOf(0x86).Queue(167);
            string info = "InterfaceCpldTest";
            Assert.True(hw.RunTest(progress.Add, ref info, 167));
            Assert.Equal("Test 'Interface CPLD test' finished, see individual test results above. Device successfully passed all tests.\r\n" +
                         "Interface test result : 167", info);

            dev.EndPointOf(0x86).Queue(166);
            info = "InterfaceCpldTest";
            Assert.False(hw.RunTest(progress.Add, ref info, 167));
            Assert.Equal("Test 'Interface CPLD test' finished, see individual test results above. 1 errors.\r\n" +
                         "Interface test result : 166", info);

            // A ramp of 60 bytes read back as zeros: byte 0 matches, 1 to 50 are listed, the 51st
            // mismatch ends the test.
            dev.EndPointOf(0x86).Queue(new byte[60]);
            info = "ExternalRamBankTest";
            Assert.False(hw.RunTest(progress.Add, ref info, 0, 60, 0));
            string[] lines = info.Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal(51, lines.Length);
            Assert.Equal("RAM verification errors [1] : 1!=0", lines[0]);
            Assert.Equal("51 errors. Not showing more than ten errors.", lines[50]);
            Assert.Equal(new[] { "Test in progress 10%", "Test in progress 90%" }, progress);

            info = "NoSuchTest";
            Assert.False(hw.RunTest(progress.Add, ref info));
            Assert.Equal("Test procedure 'NoSuchTest' incorrect", info);
        }

        [Fact]
        public void LogicDAQServiceTestReportNamesTheTestItsVerdictAndTheValue()
        {
            CyUSBDevice dev;
            IHardware hw = new LogicDAQ.Hardware.Hardware(Opened("LogicDAQ", out dev));

            // The interface test writes register 28 and reads it back.
            dev.ControlEndPt.Queue(BitConverter.GetBytes(42));
            string info = "InterfaceTest";
            Assert.True(hw.RunTest(s => { }, ref info, 42));
            Assert.Equal("Test 'InterfaceTest' finished, see individual test results above. Device successfully passed all tests.\r\n" +
                         "Interface test result : 42", info);

            // 60 index words read back as zeros over EP6.
            dev.EndPointOf(0x86).Queue(new byte[240]);
            info = "ExternalRamTest";
            Assert.False(hw.RunTest(s => { }, ref info, 0, 60));
            string[] lines = info.Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal("RAM verification errors [1] : 1!=0", lines[0]);
            Assert.Equal("51 errors. Not showing more than ten errors.", lines[50]);
        }
    }

    /// <summary>
    /// An info page whose file cannot be read names the file and the error.
    /// </summary>
    [Collection("1 ViewModels")]
    public class InfoPageMessagesTests
    {
        [Fact]
        public void AnUnreadablePageNamesTheFileAndTheError()
        {
            string path = "StartInfo\\Programmers.txt";
            Directory.CreateDirectory("StartInfo");
            File.WriteAllText(path, "text");
            try
            {
                using (FileStream locked = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    IOException error = Assert.ThrowsAny<IOException>(() => new StreamReader(path));
                    Assert.Equal("Exception occured while reading file '" + path + "'. " + error.Message, new ProgrammersViewModel().Text);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
