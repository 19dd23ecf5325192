using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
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
using LogicHardware = LogicDAQ.Hardware.Hardware;

namespace DAQ.Tests
{
    /// <summary>
    /// The logic analyser's hardware layer over an attached stand-in device: options decoded into
    /// FPGA register words, a capture read back into a Measure, and a logged capture re-opened.
    /// USBFX2 writes a register as vendor request 0xB5 (wValue = register, 4 bytes low first),
    /// reads one as 0xB6, and moves a register block over EP2 (out) or EP6 (in) after a 0xB5
    /// select with no data.
    /// </summary>
    public class LogicDAQTests
    {
        // Device-mode list of the hardware: 0 digital 32ch, 1 digital 16ch (2 samples a word),
        // 2 PG 16ch + digital 16ch, 3 PG 32ch.
        private const int ModeDigital32 = 0, ModeDigital16 = 1, ModePG16Digital16 = 2;

        /// <summary>
        /// An own device whose EEPROM info block names the module, with RAM size 1 (sent from bit
        /// 22 of the size register). The control endpoint is emptied after the block is read, so it
        /// answers only what a test queues.
        /// </summary>
        private static LogicHardware AttachedHardware(out CyUSBDevice dev)
        {
            List<byte> block = new List<byte>(new byte[8]);
            block.Add(0x21);
            block.AddRange(new byte[15]);
            foreach (string f in new[] { "LogicDAQ", "1.0", "0007", "", "", "", "", "", "", "" })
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
            return new LogicHardware(di);
        }

        private static byte[] Word(int w)
        {
            return BitConverter.GetBytes(w);
        }

        private static byte[] Words(IEnumerable<int> ws)
        {
            return ws.SelectMany(BitConverter.GetBytes).ToArray();
        }

        /// <summary>
        /// The register words written, in order: (register, value).
        /// </summary>
        private static List<Tuple<int, int>> RegisterWrites(CyUSBDevice dev)
        {
            return dev.ControlEndPt.Written.Where(t => t.ReqCode == 0xB5 && t.Data.Length == 4)
                      .Select(t => Tuple.Create((int)t.Value, BitConverter.ToInt32(t.Data, 0))).ToList();
        }

        /// <summary>
        /// Runs one capture as the coordinator starts it and waits for the worker to end. It is
        /// started from a pool thread so that the worker reports its end there, not to the test's
        /// synchronization context.
        /// </summary>
        private static RunWorkerCompletedEventArgs Capture(LogicHardware hw, OptionBag options, List<string> statusTexts = null)
        {
            HardwareContext hc = new HardwareContext { ArenaID = "LogicDAQ", HardwareOptions = options, LocalEventAggregator = new EventAggregator() };
            ManualResetEvent done = new ManualResetEvent(false);
            RunWorkerCompletedEventArgs end = null;
            hc.LocalEventAggregator.GetEvent<CaptureCompleted>().Subscribe(e => { end = (RunWorkerCompletedEventArgs)e; done.Set(); }, true);
            if (statusTexts != null)
                hc.LocalEventAggregator.GetEvent<DeviceStatusTextChangedEvent>().Subscribe(t => { lock (statusTexts) statusTexts.Add(t); }, true);
            // The defaults are new to the bag; taken as they are, the loop starts from them.
            options.IsDirty();
            Assert.True(Task.Run(() => hw.MeasurementCapture(hc)).Result);
            Assert.True(done.WaitOne(20000));
            return end;
        }

        [Fact]
        public void OptionsReachTheFpgaRegistersAndThePatternIsUploaded()
        {
            CyUSBDevice dev;
            LogicHardware hw = AttachedHardware(out dev);
            OptionBag opts = hw.GetDefaultOptions();
            opts.SetOption("GeneralMode", (int)GeneralModeType.GENERALMODE_SINGLE);
            opts.SetOption("DeviceMode", ModePG16Digital16);
            opts.SetOption("BufferSize", 16);
            opts.SetOption("PostTriggerPercent", 50);
            opts.SetOption("PinAux", 1);                    // trigger output
            opts.SetOption("InterlevelCondition", 3);       // level 1 THEN level 2
            opts.SetOption("InterlevelDelayValue", 1000.0); // ns
            opts.SetOption("TriggerDelayValue", 1000.0);
            opts.SetOption("PGResolution", 7);              // 1 µs
            opts.SetOption("PGSequenceLength", 4);
            opts.SetOption("PGPattern", new[] { 1, 2, 4, 8 });
            // Level 1: rising edge on channel 5, channel 3 high, channel 4 low, 3 edges skipped.
            // Level 2: pattern with channel 31 high. This mode numbers the channel options by 32.
            string edge = OptionBag.OptionNameNumbered("LevelChannelEdge", 32);
            string pattern = OptionBag.OptionNameNumbered("LevelChannelPattern", 32);
            opts.SetOption("LevelCondition", 0, (int)LevelConditionType.Edge);
            opts.SetOption(edge, 0, 5, (int)DigitalChannelEdgeType.RISING);
            opts.SetOption(pattern, 0, 3, (int)DigitalChannelPatternType.ALWAYS_1);
            opts.SetOption(pattern, 0, 4, (int)DigitalChannelPatternType.ALWAYS_0);
            opts.SetOption("LevelEdgesToSkip", 0, 3);
            opts.SetOption("LevelPatternWidth", 0, 2);
            opts.SetOption("LevelCondition", 1, (int)LevelConditionType.Pattern);
            opts.SetOption(pattern, 1, 31, (int)DigitalChannelPatternType.ALWAYS_1);
            // Status: all stages done, on both reads; the stop word; 16 sample words.
            dev.ControlEndPt.Queue(Word(31));
            dev.ControlEndPt.Queue(Word(31));
            dev.ControlEndPt.Queue(Word(0));
            dev.EndPointOf(0x86).Queue(Words(Enumerable.Range(0, 16)));

            Capture(hw, opts);

            // Control word 644: RAM mode 4 (200 MHz), PG sub mode 1 and PG mode 2 (run).
            var expected = new[]
            {
                Tuple.Create(3, (215 << 8) | 95),          // thresholds: out 3.3 V, in 1.8 V
                Tuple.Create(27, 204 | (204 << 16)),       // both analog inputs 2 V, DC
                Tuple.Create(5, 0), Tuple.Create(6, 0),    // 200 MHz; no generator output
                Tuple.Create(0, 644), Tuple.Create(7, 3),
                Tuple.Create(4, (1 << 22) | 15),
                Tuple.Create(22, 5), Tuple.Create(24, 3), Tuple.Create(16, 1 << 4), Tuple.Create(18, 1 << 3),
                Tuple.Create(20, 2), Tuple.Create(12, 2),
                Tuple.Create(23, 0), Tuple.Create(25, 0), Tuple.Create(17, 0), Tuple.Create(19, int.MinValue),
                Tuple.Create(21, 0), Tuple.Create(13, 4),
                Tuple.Create(11, 2), Tuple.Create(15, 100), Tuple.Create(14, 7), Tuple.Create(26, 200),
                Tuple.Create(29, 127), Tuple.Create(30, 127),
                Tuple.Create(10, 199),                     // PG step 1 µs = 200 × 5 ns
                Tuple.Create(0, 516), Tuple.Create(0, 580), Tuple.Create(9, 2), Tuple.Create(0, 516),
                Tuple.Create(2, 1), Tuple.Create(2, 0), Tuple.Create(0, 0), Tuple.Create(0, 644),
                Tuple.Create(1, 3),                        // run with the pattern generator
                Tuple.Create(0, 642),                      // PC read of the capture RAM
                Tuple.Create(1, 0)                         // stop
            };
            Assert.Equal(expected, RegisterWrites(dev));
            Assert.Equal(Words(new[] { 1, 2, 4, 8 }), Assert.Single(dev.EndPointOf(0x02).Written).Data);
        }

        [Fact]
        public void ACaptureTurnsTheStatusAndSampleWordsIntoTheMeasure()
        {
            CyUSBDevice dev;
            LogicHardware hw = AttachedHardware(out dev);
            OptionBag opts = hw.GetDefaultOptions();
            opts.SetOption("GeneralMode", (int)GeneralModeType.GENERALMODE_SINGLE);
            opts.SetOption("DeviceMode", ModeDigital16);
            opts.SetOption("SamplingClock", 2);             // 100 MHz
            opts.SetOption("BufferSize", 4);
            // Waiting for level 1, then for level 2, then done; each pass reads the status twice.
            foreach (int status in new[] { 1, 1, 3, 3, 31, 31 })
                dev.ControlEndPt.Queue(Word(status));
            // Stop word: RAM mode 0, position 3, i.e. 1 word from the end of the 4-word RAM.
            dev.ControlEndPt.Queue(Word(3));
            // Each word holds two 16-bit samples: low 0x10 + i, high 0x20 + i.
            dev.EndPointOf(0x86).Queue(Words(Enumerable.Range(0, 4).Select(i => ((0x20 + i) << 16) | (0x10 + i))));
            List<string> texts = new List<string>();

            RunWorkerCompletedEventArgs end = Capture(hw, opts, texts);

            // The measure is kept in the history before it is handed to the coordinator, which
            // (a WPF class) is absent here, so the hand-over ends the worker with an error.
            Assert.IsType<NullReferenceException>(end.Error);
            Measure m = hw.History[0];
            Assert.Equal(new[] { 0x10, 0x21, 0x22, 0x23, 0x20, 0x11, 0x12, 0x13 }, Assert.Single(m.DigitalBuffer));
            Assert.Equal(16, m.DigitalChannelsCount);
            Assert.Equal(0, m.AnalogChannelsCount);
            Assert.Equal(100e6, m.SamplingRate);
            Assert.Contains(Infrastructure.Resources.Strings.HardwareStatus_WaitingTriggerL1, texts);
            Assert.Contains(Infrastructure.Resources.Strings.HardwareStatus_WaitingTriggerL2, texts);
            // Sub mode 1 doubles the post-trigger count: 2 samples of 4, sent as (2 − 1) << 1.
            Assert.Contains(Tuple.Create(14, 2), RegisterWrites(dev));
        }

        [Fact]
        public void ALoggedCaptureIsReadBackByLoggerData()
        {
            CyUSBDevice dev;
            LogicHardware hw = AttachedHardware(out dev);
            string file = Path.Combine(Path.GetTempPath(), "LogicDAQTests-" + Guid.NewGuid().ToString("N") + ".dql");
            OptionBag opts = hw.GetDefaultOptions();
            opts.SetOption("DeviceMode", ModeDigital32);
            opts.SetOption("BufferSize", 8);                // logger buffers of 4 words
            opts.SetOption("IsLogger", true);
            opts.SetOption("LogStopOnError", true);
            opts.SetOption("LogFileName", file);
            // Buffer ready on bit 64 set, then on bit 64 clear; then bit 128 flags an error,
            // which stops the logger before its buffer is read.
            foreach (int status in new[] { 64, 0, 64 | 128 })
                dev.ControlEndPt.Queue(Word(status));
            dev.EndPointOf(0x86).Queue(Words(new[] { 1, 2, 3, 4 }));
            dev.EndPointOf(0x86).Queue(Words(new[] { 5, 6, 7, 8 }));
            try
            {
                RunWorkerCompletedEventArgs end = Capture(hw, opts);

                Assert.Null(end.Error);
                LoggerState state = hw.GetLoggerState();
                Assert.Equal(new long[] { 2, 2 * (12 + 16), 1, 2 }, new[] { state.BuffersWriten, state.BytesWriten, state.StopCondition, state.FirstWrongBuffer });
                Assert.False(state.LoggingActive);
                LoggerData data = new LoggerData(file, (int)DeviceModeType.dmtBasicAx0Dx32Rx1, hw, opts);
                Assert.True(data.LoggerDataValid());
                Assert.Equal(2, data.BuffersWriten);
                Assert.Equal(2, data.FirstWrongBuffer);
                Assert.Equal(Enumerable.Range(1, 8), Assert.Single(data.GetMeasure().DigitalBuffer));
                Assert.Equal(4 / 200e6, data.GetBufferTime(1));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ALoggerThatCannotStartStillFinishesItsFile()
        {
            CyUSBDevice dev;
            LogicHardware hw = AttachedHardware(out dev);
            string file = Path.Combine(Path.GetTempPath(), "LogicDAQTests-" + Guid.NewGuid().ToString("N") + ".dql");
            OptionBag opts = hw.GetDefaultOptions();
            opts.SetOption("IsLogger", true);
            opts.SetOption("LogFileName", file);
            // Unplugged after opening: the first register write of the logger fails.
            USBDeviceList.Detach(dev);
            try
            {
                Capture(hw, opts);

                Assert.Equal(16, hw.GetLoggerState().StopCondition);
                // The file is closed and carries its trailer and stamp.
                using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                Assert.NotEqual("", Helpers.ReadOwnFileStamp(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
