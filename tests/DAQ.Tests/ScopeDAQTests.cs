using System;
using System.Collections.Generic;
using System.Linq;
using CyUSB;
using Infrastructure;
using Infrastructure.Calculations;
using Xunit;
using static DAQ.Tests.TestDevice;
using ScopeHardware = ScopeDAQ.Hardware.Hardware;

namespace DAQ.Tests
{
    /// <summary>
    /// The oscilloscope's hardware layer over an attached stand-in device: its analog modes
    /// decoded into the front-end and trigger registers, and captures read back into channel A
    /// and B voltages and digital lanes.
    /// </summary>
    public class ScopeDAQTests
    {
        // Device-mode list of the scope: 0 analog 2ch + digital 16ch, 1 analog 2ch on 2xRam.
        private const int ModeAnalogDigital16 = 0, ModeAnalogDoubleRam = 1;
        // Gain list: 0 is 2 V (range 20000), 1 is 1 V (10000), 2 is 500 mV (5000, divider on),
        // 3 is 200 mV (2000), 5 is 50 mV (500).
        private const int Gain2V = 0, Gain1V = 1, Gain500mV = 2, Gain200mV = 3, Gain50mV = 5;

        private static ScopeHardware AttachedHardware(out CyUSBDevice dev)
        {
            return new ScopeHardware(TestDevice.Opened("ScopeDAQ", out dev));
        }

        private static double Volts(int raw, int range)
        {
            return (raw - 127) * (range / 382.5);
        }

        [Fact]
        public void AnAnalogModeReachesTheFrontEndAndTriggerRegisters()
        {
            CyUSBDevice dev;
            ScopeHardware hw = AttachedHardware(out dev);
            OptionBag opts = hw.GetDefaultOptions();
            opts.SetOption("DeviceMode", ModeAnalogDigital16);
            opts.SetOption("BufferSize", 16);
            opts.SetOption("AnalogChannelGain", 0, Gain50mV);
            opts.SetOption("AnalogChannelGain", 1, Gain500mV);
            opts.SetOption("AnalogChannelCoupling", 1, 1);  // AC
            // Level 1: channel A falling through 100 mV, medium noise rejection. Level 2: rising
            // edge on digital lane 5, numbered by the 16 lanes of this mode.
            opts.SetOption("LevelCondition", 0, (int)LevelConditionType.AnalogA_TRIG);
            opts.SetOption("AnalogChannelEdge", 0, 1);
            opts.SetOption("AnalogTriggerLevel", 0, 100);
            opts.SetOption("NoiseRejection", 0, 2);
            opts.SetOption("LevelCondition", 1, (int)LevelConditionType.Edge);
            opts.SetOption(OptionBag.OptionNameNumbered("LevelChannelEdge", 16), 1, 5, (int)DigitalChannelEdgeType.RISING);

            Capture(hw, dev, opts, 0, new int[16]);

            List<Tuple<int, int>> writes = RegisterWrites(dev);
            // A: PWM 51 without the divider (bit 8); B: PWM 51 with the divider, AC (bit 25).
            Assert.Contains(Tuple.Create(27, 51 | (1 << 8) | (51 << 16) | (1 << 25)), writes);
            Assert.Contains(Tuple.Create(12, 15), writes);                       // analog A falling
            // Level byte 127 · (3 · 100 / 500 + 1) = 203, noise rejection 2 from bit 8, source A.
            Assert.Contains(Tuple.Create(29, (2 << 8) | 203), writes);
            Assert.Contains(Tuple.Create(30, 127), writes);
            Assert.Contains(Tuple.Create(23, 5), writes);                        // level 2 edge lane
            Assert.Equal(2, hw.AnalogChannelCount);
            Assert.Equal(16, hw.DigitalChannelCount);
            Assert.Equal(16, hw.GetOption(OptionKey.okDigitalChannelsMaxCount, null));

            // Level 1 on channel B rising through -300 mV: B's source bit and B's range (200 mV,
            // 2000) scale both levels, A at 1 V AC and 500 mV, B DC; level 2 keeps its edge.
            dev.ControlEndPt.Clear();
            opts.SetOption("AnalogChannelGain", 0, Gain1V);
            opts.SetOption("AnalogChannelGain", 1, Gain200mV);
            opts.SetOption("AnalogChannelCoupling", 0, 1);
            opts.SetOption("AnalogChannelCoupling", 1, 0);
            opts.SetOption("LevelCondition", 0, (int)LevelConditionType.AnalogB_TRIG);
            opts.SetOption("AnalogChannelEdge", 1, 0);
            opts.SetOption("AnalogTriggerLevel", 0, 500);
            opts.SetOption("AnalogTriggerLevel", 1, -300);
            opts.SetOption("NoiseRejection", 0, 3);
            opts.SetOption("NoiseRejection", 1, 1);
            Capture(hw, dev, opts, 0, new int[16]);
            writes = RegisterWrites(dev);
            Assert.Contains(Tuple.Create(12, 16), writes);                       // analog B rising
            // 127 · (3 · 500 / 2000 + 1) = 222 and 127 · (3 · -300 / 2000 + 1) = 69, source B.
            Assert.Contains(Tuple.Create(29, (1 << 12) | (3 << 8) | 222), writes);   // 5086
            Assert.Contains(Tuple.Create(30, (1 << 12) | (1 << 8) | 69), writes);    // 4421
        }

        [Fact]
        public void ACaptureTurnsSampleWordsIntoChannelVoltagesAndDigitalLanes()
        {
            CyUSBDevice dev;
            ScopeHardware hw = AttachedHardware(out dev);
            OptionBag opts = hw.GetDefaultOptions();
            opts.SetOption("DeviceMode", ModeAnalogDigital16);
            opts.SetOption("BufferSize", 4);
            opts.SetOption("AnalogChannelGain", 0, Gain2V);
            opts.SetOption("AnalogChannelGain", 1, Gain50mV);
            // Each word: channel B in bits 24-31, channel A in bits 16-23, the lanes below.
            int[] a = { 200, 127, 0, 54 };
            int[] b = { 127, 255, 100, 130 };
            int[] lanes = { 0x0001, 0x8000, 0xFFFF, 0x1234 };
            int[] words = Enumerable.Range(0, 4).Select(i => (b[i] << 24) | (a[i] << 16) | lanes[i]).ToArray();

            Measure m = Capture(hw, dev, opts, 0, words);

            Assert.Equal(2, m.AnalogChannelsCount);
            Assert.Equal(16, m.DigitalChannelsCount);
            Assert.Equal(4, m.BufferSize);
            Assert.Equal(a.Select(v => Volts(v, 20000)), m.AnalogBuffer[0]);
            Assert.Equal(b.Select(v => Volts(v, 500)), m.AnalogBuffer[1]);
            Assert.Equal(lanes, Assert.Single(m.DigitalBuffer));
            // 0 on A and 255 on B are the ends of the converter's range.
            Assert.Equal(new[] { true, true }, m.AnalogOverRange);
            Assert.Equal(128 * 500 / 382.5, m.SaturationHigh[1], 9);
        }

        [Fact]
        public void TheDoubleRamModeUnpacksTwoSamplePairsAWordAroundTheStopPosition()
        {
            CyUSBDevice dev;
            ScopeHardware hw = AttachedHardware(out dev);
            OptionBag opts = hw.GetDefaultOptions();
            opts.SetOption("DeviceMode", ModeAnalogDoubleRam);
            opts.SetOption("BufferSize", 4);
            // Word j holds pair 10 + j in its low half and pair 20 + j in its high half; each pair
            // is A in the low byte, A + 100 as B in the high byte.
            Func<int, int> pair = v => ((v + 100) << 8) | v;
            int[] words = Enumerable.Range(0, 4).Select(j => (pair(20 + j) << 16) | pair(10 + j)).ToArray();

            // Stop word: RAM mode 0, position 3, i.e. 1 word from the end of the 4-word RAM.
            Measure m = Capture(hw, dev, opts, 3, words);

            int[] order = { 10, 21, 22, 23, 20, 11, 12, 13 };
            Assert.Equal(8, m.BufferSize);
            Assert.Equal(order.Select(v => Volts(v, 20000)), m.AnalogBuffer[0]);
            Assert.Equal(order.Select(v => Volts(v + 100, 20000)), m.AnalogBuffer[1]);
            Assert.Empty(m.DigitalBuffer);
            Assert.Equal(0, m.DigitalChannelsCount);
        }

        [Fact]
        public void TheFftLengthsOfferedFollowTheBuffer()
        {
            CyUSBDevice dev;
            ScopeHardware hw = AttachedHardware(out dev);

            // A 1024-word buffer offers FFT lengths up to 1024 only.
            OptionList lengths = hw.GetOptionList(OptionListKey.olkFftBufLengths, null, true);
            lengths.WorkMode = hw.GetOptionListWorkMode(OptionListKey.olkFftBufLengths, 1024);
            Assert.Equal(new[] { 256, 512, 1024 }, lengths.Where(i => i.IsVisible).Select(i => (int)i.PayLoad));
        }
    }
}
