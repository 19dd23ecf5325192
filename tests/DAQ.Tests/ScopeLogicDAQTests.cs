using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyUSB;
using Infrastructure;
using Infrastructure.Calculations;
using Infrastructure.Events;
using Microsoft.Practices.Prism.Events;
using Xunit;
using MixedHardware = ScopeLogicDAQ.Hardware.Hardware;

namespace DAQ.Tests
{
    /// <summary>
    /// The mixed-signal module's hardware layer over an attached stand-in device: captures in its
    /// pattern-generator modes, read back into channel A and B voltages and the 16 lanes below
    /// them. Register words travel as in LogicDAQTests.
    /// </summary>
    public class ScopeLogicDAQTests
    {
        // Device-mode list: 0 analog + digital 16ch, 1 analog on 2xRam, 2 PG 16ch + analog,
        // 3 PG 8ch + analog + digital 8ch.
        private const int ModePG16Analog = 2, ModePG8Analog8Digital = 3;

        private static MixedHardware AttachedHardware(out CyUSBDevice dev)
        {
            List<byte> block = new List<byte>(new byte[8]);
            block.Add(0x21);
            block.AddRange(new byte[15]);
            foreach (string f in new[] { "ScopeLogicDAQ", "1.0", "0007", "", "", "", "", "", "", "" })
            {
                byte[] b = Encoding.UTF8.GetBytes(f);
                block.Add((byte)(b.Length >> 8));
                block.Add((byte)b.Length);
                block.AddRange(b);
            }
            byte[] eeprom = new byte[128];
            block.CopyTo(eeprom);
            BitConverter.GetBytes(block.Count).CopyTo(eeprom, 0);
            BitConverter.GetBytes(block.Count + 323).CopyTo(eeprom, 4);
            dev = new CyUSBDevice(0x1781, 0x0F00);
            dev.ControlEndPt.Queue(eeprom);
            DeviceInfo di = new DeviceInfo(dev);
            dev.ControlEndPt.Clear();
            return new MixedHardware(di);
        }

        private static byte[] Words(IEnumerable<int> ws)
        {
            return ws.SelectMany(BitConverter.GetBytes).ToArray();
        }

        /// <summary>
        /// One single-mode capture whose stages are all done at once; the measure ends in the
        /// history (the hand-over to the absent coordinator ends the worker).
        /// </summary>
        private static Measure Capture(MixedHardware hw, CyUSBDevice dev, OptionBag options, int[] samples)
        {
            options.SetOption("GeneralMode", (int)GeneralModeType.GENERALMODE_SINGLE);
            dev.ControlEndPt.Queue(BitConverter.GetBytes(31));
            dev.ControlEndPt.Queue(BitConverter.GetBytes(31));
            dev.ControlEndPt.Queue(BitConverter.GetBytes(0));
            dev.EndPointOf(0x86).Queue(Words(samples));
            HardwareContext hc = new HardwareContext { ArenaID = "ScopeLogicDAQ", HardwareOptions = options, LocalEventAggregator = new EventAggregator() };
            ManualResetEvent done = new ManualResetEvent(false);
            hc.LocalEventAggregator.GetEvent<CaptureCompleted>().Subscribe(e => done.Set(), true);
            options.IsDirty();
            Assert.True(Task.Run(() => hw.MeasurementCapture(hc)).Result);
            Assert.True(done.WaitOne(20000));
            return hw.History[0];
        }

        private static double Volts(int raw)
        {
            // The default gain is 2 V: range 20000 over 382.5 counts.
            return (raw - 127) * (20000 / 382.5);
        }

        [Fact]
        public void AMixedCaptureGivesVoltagesAndLanesWhileThePatternRuns()
        {
            CyUSBDevice dev;
            MixedHardware hw = AttachedHardware(out dev);
            OptionBag opts = hw.GetDefaultOptions();
            opts.SetOption("DeviceMode", ModePG8Analog8Digital);
            opts.SetOption("BufferSize", 4);
            // The pattern drives the upper 8 of the 16 lanes.
            opts.SetOption("PGSequenceLength", 4);
            opts.SetOption("PGPattern", new[] { 0x100, 0x200, 0x400, 0x800 });
            int[] a = { 127, 160, 90, 255 };
            int[] b = { 30, 127, 200, 128 };
            int[] lanes = { 0x0101, 0x0202, 0x0403, 0x0804 };
            int[] words = Enumerable.Range(0, 4).Select(i => (b[i] << 24) | (a[i] << 16) | lanes[i]).ToArray();

            Measure m = Capture(hw, dev, opts, words);

            Assert.Equal(new[] { 2, 8, 8 }, new[] { m.AnalogChannelsCount, m.DigitalChannelsCount, m.PGChannelsCount });
            Assert.Equal(a.Select(Volts), m.AnalogBuffer[0]);
            Assert.Equal(b.Select(Volts), m.AnalogBuffer[1]);
            Assert.Equal(lanes, Assert.Single(m.DigitalBuffer));
            // The pattern went to the internal RAM, and the run word starts the generator (bit 1).
            Assert.Equal(Words(new[] { 0x100, 0x200, 0x400, 0x800 }), Assert.Single(dev.EndPointOf(0x02).Written).Data);
            Assert.Contains(Tuple.Create(1, 3), dev.ControlEndPt.Written.Where(t => t.ReqCode == 0xB5 && t.Data.Length == 4)
                                                      .Select(t => Tuple.Create((int)t.Value, BitConverter.ToInt32(t.Data, 0))));
        }

        [Fact]
        public void ThePG16ModeUnpacksBothChannelsBesideTheGeneratorLanes()
        {
            CyUSBDevice dev;
            MixedHardware hw = AttachedHardware(out dev);
            OptionBag opts = hw.GetDefaultOptions();
            opts.SetOption("DeviceMode", ModePG16Analog);
            opts.SetOption("BufferSize", 2);
            opts.SetOption("PGSequenceLength", 2);

            Measure m = Capture(hw, dev, opts, new[] { (100 << 24) | (150 << 16) | 0xA5A5, (140 << 24) | (120 << 16) | 0x5A5A });

            Assert.Equal(new[] { 2, 0, 16 }, new[] { m.AnalogChannelsCount, m.DigitalChannelsCount, m.PGChannelsCount });
            Assert.Equal(new[] { Volts(150), Volts(120) }, m.AnalogBuffer[0]);
            Assert.Equal(new[] { Volts(100), Volts(140) }, m.AnalogBuffer[1]);
            Assert.Equal(new[] { 0xA5A5, 0x5A5A }, Assert.Single(m.DigitalBuffer));
        }
    }
}
