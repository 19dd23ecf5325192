using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using CyUSB;
using Infrastructure;
using Infrastructure.Calculations;
using Xunit;
using static DAQ.Tests.TestDevice;
using LogicHardware = LogicDAQ.Hardware.Hardware;

namespace DAQ.Tests
{
    /// <summary>
    /// The logic analyser's hardware layer over an attached stand-in device: options decoded into
    /// FPGA register words, a capture read back into a Measure, and a logged capture re-opened.
    /// </summary>
    public class LogicDAQTests
    {
        // Device-mode list of the hardware: 0 digital 32ch, 1 digital 16ch (2 samples a word),
        // 2 PG 16ch + digital 16ch, 3 PG 32ch.
        private const int ModeDigital32 = 0, ModeDigital16 = 1, ModePG16Digital16 = 2;

        private static LogicHardware AttachedHardware(out CyUSBDevice dev)
        {
            return new LogicHardware(TestDevice.Opened("LogicDAQ", out dev));
        }

        private static byte[] Word(int w)
        {
            return BitConverter.GetBytes(w);
        }

        [Fact]
        public void OptionsReachTheFpgaRegistersAndThePatternIsUploaded()
        {
            CyUSBDevice dev;
            LogicHardware hw = AttachedHardware(out dev);
            OptionBag opts = hw.GetDefaultOptions();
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

            Capture(hw, dev, opts, 0, Enumerable.Range(0, 16).ToArray());

            // The registers the options set (none missing): control word 644 (RAM mode 4 at
            // 200 MHz, PG sub mode 1, PG mode 2), RAM size 1 with 16 words, post-trigger 8 - 1,
            // aux pin source, level 1 THEN level 2, both delays (1000 ns / 10 and / 5), level 1
            // edge channel 5 with 3 skipped and channels 4 and 3 in the pattern, level 2 channel
            // 31, PG step 200 × 5 ns, and the run word with the pattern generator.
            var optionDriven = new[]
            {
                Tuple.Create(0, 644), Tuple.Create(4, (1 << 22) | 15), Tuple.Create(14, 7), Tuple.Create(11, 2),
                Tuple.Create(7, 3), Tuple.Create(15, 100), Tuple.Create(26, 200), Tuple.Create(22, 5),
                Tuple.Create(24, 3), Tuple.Create(16, 1 << 4), Tuple.Create(18, 1 << 3), Tuple.Create(19, int.MinValue),
                Tuple.Create(10, 199), Tuple.Create(1, 3)
            };
            Assert.Empty(optionDriven.Except(RegisterWrites(dev)));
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

            Capture(hw, opts, texts);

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
