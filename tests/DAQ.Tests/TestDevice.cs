using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using CyUSB;
using Infrastructure;
using Infrastructure.Calculations;
using Infrastructure.Calculations.Enums;
using Infrastructure.Events;
using Infrastructure.Interfaces;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.UnityExtensions;
using Unity;
using Unity.Lifetime;
using Xunit;
using Xunit.Abstractions;

// One test at a time, the collections in name order: once a test runs a hardware path that touches
// the (WPF) coordinator type, Mono fails to load the view-model types, so their tests ("1 …", "2 …")
// run first.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("DAQ.Tests.CollectionsByName", "DAQ.Tests")]

namespace DAQ.Tests
{
    /// <summary>
    /// The common service locator is one for the process: the tests that set it share a
    /// collection.
    /// </summary>
    [CollectionDefinition("ServiceLocator", DisableParallelization = true)]
    public class ServiceLocatorCollection
    {
    }

    public class CollectionsByName : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// Own devices over the CyUSB stand-in, and the FPGA traffic of the LogicDAQ hardware class
    /// (which ScopeDAQ and ScopeLogicDAQ derive from). USBFX2 writes a register as vendor request
    /// 0xB5 (wValue = register, 4 bytes low first), reads one as 0xB6, and moves a register block
    /// over EP2 (out) or EP6 (in) after a 0xB5 select with no data. Also the VibroDAQ run options
    /// and the sensor container its hardware reads.
    /// </summary>
    internal static class TestDevice
    {
        /// <summary>
        /// An own device (VID 0x1781) whose EEPROM holds the info block at 0x5000: an 8-byte header
        /// (total size, total size + 323, both little-endian), 16 config bytes (byte 0: mode in the
        /// high nibble, RAM size in the low 2 bits), then each field as a big-endian 2-byte length
        /// and its UTF-8 bytes. The device answers the 128-byte reads from the 2K info area.
        /// </summary>
        internal static CyUSBDevice Own(byte config0, params string[] fields)
        {
            List<byte> block = new List<byte>(new byte[8]);
            block.Add(config0);
            block.AddRange(new byte[15]);
            foreach (string f in fields)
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
            CyUSBDevice dev = new CyUSBDevice(0x1781, 0x0F00);
            dev.ControlEndPt.Queue(eeprom);
            return dev;
        }

        /// <summary>
        /// The module's own device as its hardware class opens it: the info block (RAM size 1,
        /// sent from bit 22 of the size register) is read, then the control endpoint is emptied,
        /// so it answers only what a test queues.
        /// </summary>
        internal static DeviceInfo Opened(string module, out CyUSBDevice dev)
        {
            dev = Own(0x21, module, "1.0", "0007", "", "", "", "", "", "", "");
            DeviceInfo info = new DeviceInfo(dev);
            dev.ControlEndPt.Clear();
            return info;
        }

        internal static byte[] Words(IEnumerable<int> ws)
        {
            return ws.SelectMany(BitConverter.GetBytes).ToArray();
        }

        /// <summary>
        /// The register words written, in order: (register, value).
        /// </summary>
        internal static List<Tuple<int, int>> RegisterWrites(CyUSBDevice dev)
        {
            return dev.ControlEndPt.Written.Where(t => t.ReqCode == 0xB5 && t.Data.Length == 4)
                      .Select(t => Tuple.Create((int)t.Value, BitConverter.ToInt32(t.Data, 0))).ToList();
        }

        /// <summary>
        /// Runs one capture as the coordinator starts it and waits for the worker to end. It is
        /// started from a pool thread so that the worker reports its end there, not to the test's
        /// synchronization context.
        /// </summary>
        internal static RunWorkerCompletedEventArgs Capture(IHardware hw, OptionBag options, List<string> statusTexts = null)
        {
            HardwareContext hc = new HardwareContext { HardwareOptions = options, LocalEventAggregator = new EventAggregator() };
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

        /// <summary>
        /// One single-mode capture whose stages are all done at once: the status twice, the stop
        /// word, then the sample words. The measure ends in the history; the hand-over to the
        /// coordinator (a WPF class, absent here) ends the worker.
        /// </summary>
        internal static Measure Capture(IHardware hw, CyUSBDevice dev, OptionBag options, int stopWord, int[] samples)
        {
            options.SetOption("GeneralMode", (int)GeneralModeType.GENERALMODE_SINGLE);
            dev.ControlEndPt.Queue(BitConverter.GetBytes(31));
            dev.ControlEndPt.Queue(BitConverter.GetBytes(31));
            dev.ControlEndPt.Queue(BitConverter.GetBytes(stopWord));
            dev.EndPointOf(0x86).Queue(Words(samples));
            Capture(hw, options);
            return hw.History[0];
        }

        /// <summary>
        /// The container as the bootstrapper sets it up: SensorDB a singleton, the common service
        /// locator over Unity. Sensor 0 gives 100 mV per unit, sensor 1 50 mV.
        /// </summary>
        internal static void Sensors()
        {
            UnityContainer container = new UnityContainer();
            container.RegisterType<SensorDB>(new ContainerControlledLifetimeManager());
            container.Resolve<SensorDB>().Add(new Sensor("A1", "accelerometer", 100, 0, SensorTypeType.sttA));
            container.Resolve<SensorDB>().Add(new Sensor("A2", "accelerometer", 50, 0, SensorTypeType.sttA));
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
        }

        /// <summary>
        /// The options of a run as the hardware defaults and the setup view model leave them (the
        /// defaults themselves read a coordinator static): 10 kHz, 400 samples, ±5 V on A and
        /// ±1 V on B, sensor 0 on every plane, a 10 g test mass and a rotor of 10 kg, G6.3, 50 rev/s.
        /// </summary>
        internal static OptionBag VibroOptions(int run, int deviceMode = 0, PlaceType place = PlaceType.Light)
        {
            OptionBag bag = new OptionBag();
            object[] values =
            {
                "GeneralMode", 0, "VibroMeasurementNumber", run, "DeviceMode", deviceMode, "SamplingClock", 4,
                "BufferSize", 400, "BufferSizeIndex", 0, "FftBufferSize", 0, "SpeedTolerance", 0,
                "BeepOnTrigger", false, "CaptureStartedOnTabNumber", 0, "AveragesCount", 1, "AutoSaveSession", false,
                "HeadPoints", 0, "TestShift", 0, "VectorSplitCount", 1, "PlaceType", place, "MassTest", 10.0,
                "SensorA", 0, "SensorB", 0, "SensorC", 0, "SensorD", 0,
                "RotorType", RotorType.Rotor1P, "RotorMass", 10.0, "RotorClass", RotorClass.G6_3, "RotorSpeed", 50.0,
                "RotordA", 100.0, "RotordB", 50.0, "RotorDimA", 100.0, "RotorDimB", 100.0, "RotorDimL", 400.0,
                "RotorDimS", 150.0, "RotorMassCenter", true, "RotorDisbalance", RotorDisbalance.gmm,
                "IsLogger", false, "LogStopOnError", false, "LogFFTDisable", false, "LogMaxTime", 0,
                "LogMaxFileLen", 0, "LogRefreshGap", 0, "LogFileName", ""
            };
            for (int i = 0; i < values.Length; i += 2)
                bag.SetOption((string)values[i], values[i + 1]);
            for (int ch = 0; ch < 2; ch++)
            {
                bag.SetOption("AnalogChannelGain", ch, ch == 0 ? 0 : 2);
                bag.SetOption("AnalogFftWindow", ch, 0);
                bag.SetOption("AnalogTriggerLevel", ch, 0);
            }
            return bag;
        }

        /// <summary>
        /// A VibroDAQ measure of the given length at 10 kHz with a 256-point FFT, its options
        /// changed as the test asks, then decoded and frozen on the hardware as the coordinator
        /// does when it opens a log. The caller fills the channels. It sets the service locator.
        /// </summary>
        internal static Measure VibroMeasure(int samples, Action<OptionBag> change = null)
        {
            Sensors();
            CyUSBDevice dev;
            IHardware hw = new VibroDAQ.Hardware.Hardware(Opened("VibroDAQ", out dev));
            OptionBag opts = VibroOptions(0);
            opts.SetOption("BufferSize", samples);
            change?.Invoke(opts);
            hw.DecodeOptions(opts);
            hw.FrozenOptions = opts;
            return hw.GetMeasure();
        }
    }
}
