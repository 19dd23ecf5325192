using System;
using System.Linq;
using CyUSB;
using Infrastructure;
using Infrastructure.Calculations;
using Xunit;
using MixedHardware = ScopeLogicDAQ.Hardware.Hardware;

namespace DAQ.Tests
{
    /// <summary>
    /// The mixed-signal module's hardware layer over an attached stand-in device.
    /// </summary>
    public class ScopeLogicDAQTests
    {
        // Device-mode list: 0 analog + digital 16ch, 1 analog on 2xRam, 2 PG 16ch + analog,
        // 3 PG 8ch + analog + digital 8ch.
        private const int ModePG8Analog8Digital = 3;

        /// <summary>
        /// Each word: channel B in bits 24-31, channel A in bits 16-23, the 16 lanes below (the
        /// generator drives the upper 8). At the default gain of 2 V a count is 20000 / 382.5 mV
        /// about the midpoint 127.
        /// </summary>
        [Fact]
        public void AMixedCaptureGivesChannelVoltagesAndDigitalLanes()
        {
            CyUSBDevice dev;
            MixedHardware hw = new MixedHardware(TestDevice.Opened("ScopeLogicDAQ", out dev));
            OptionBag opts = hw.GetDefaultOptions();
            opts.SetOption("DeviceMode", ModePG8Analog8Digital);
            opts.SetOption("BufferSize", 4);
            int[] a = { 127, 160, 90, 255 };
            int[] b = { 30, 127, 200, 128 };
            int[] lanes = { 0x0101, 0x0202, 0x0403, 0x0804 };
            int[] words = Enumerable.Range(0, 4).Select(i => (b[i] << 24) | (a[i] << 16) | lanes[i]).ToArray();

            Measure m = TestDevice.Capture(hw, dev, opts, 0, words);

            Assert.Equal(new[] { 2, 8, 8 }, new[] { m.AnalogChannelsCount, m.DigitalChannelsCount, m.PGChannelsCount });
            Assert.Equal(a.Select(v => (v - 127) * (20000 / 382.5)), m.AnalogBuffer[0]);
            Assert.Equal(b.Select(v => (v - 127) * (20000 / 382.5)), m.AnalogBuffer[1]);
            Assert.Equal(lanes, Assert.Single(m.DigitalBuffer));
            // The 8 inputs get the default input threshold (95) in the low byte, the generator
            // the output threshold (215) in the next; no upper bank.
            Assert.Contains(Tuple.Create(3, (215 << 8) | 95), TestDevice.RegisterWrites(dev));
        }
    }
}
