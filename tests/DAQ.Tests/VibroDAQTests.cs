using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using CyUSB;
using Infrastructure;
using Infrastructure.Calculations;
using Infrastructure.Calculations.Enums;
using Infrastructure.Events;
using Infrastructure.Interfaces;
using Infrastructure.MeasureExtraData;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.UnityExtensions;
using Unity;
using Unity.Lifetime;
using VibroDAQ.Hardware;
using VibroDAQ.SessionFileHandles;
using Xunit;

namespace DAQ.Tests
{
    /// <summary>
    /// The VibroDAQ hardware over the CyUSB stand-in. The coordinator is a WPF class that does not
    /// load here, so the capture contexts carry none: a capture then ends right after it has
    /// stored its run in History (where the coordinator would be told of it).
    /// </summary>
    [Collection("ServiceLocator")]
    public class VibroDAQTests
    {
        // 400 samples span 4 revolutions; at 10 kHz the rotor turns at 10000 · 4 / 400 = 100 Hz.
        private const int Samples = 400;
        private const int Revolutions = 4;
        // A vector of 1 is a signal of amplitude 2 · 4000 counts at the rotor frequency.
        private const int CountsPerUnit = 4000;
        // Gain index 0 is ±5.0 V, index 2 ±1.0 V, full scale at 32767 counts (in mV).
        private const double Gain5V = 5000 / 32767.0;
        private const double Gain1V = 1000 / 32767.0;

        private readonly CyUSBDevice device = new CyUSBDevice(0x1781, 0x0F00);
        private readonly Hardware hardware;

        public VibroDAQTests()
        {
            // As the bootstrapper sets it up: SensorDB a singleton, the locator over Unity. Sensor 0
            // gives 100 mV per unit, sensor 1 50 mV.
            UnityContainer container = new UnityContainer();
            container.RegisterType<SensorDB>(new ContainerControlledLifetimeManager());
            container.Resolve<SensorDB>().Add(new Sensor("A1", "accelerometer", 100, 0, SensorTypeType.sttA));
            container.Resolve<SensorDB>().Add(new Sensor("A2", "accelerometer", 50, 0, SensorTypeType.sttA));
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
            // Setting the device reads its (empty) info block from the EEPROM.
            device.ControlEndPt.Queue(new byte[0x800]);
            hardware = new Hardware(new DeviceInfo(device));
            device.ControlEndPt.Clear();
        }

        /// <summary>
        /// The options of a run as the hardware defaults and the setup view model leave them (the
        /// defaults themselves read a coordinator static): 10 kHz, 400 samples, ±5 V on A and
        /// ±1 V on B, sensor 0 on every plane, a 10 g test mass and a rotor of 10 kg, G6.3, 50 rev/s.
        /// </summary>
        private static OptionBag Options(int run, int deviceMode = 0, PlaceType place = PlaceType.Light)
        {
            OptionBag bag = new OptionBag();
            object[] values =
            {
                "GeneralMode", 0, "VibroMeasurementNumber", run, "DeviceMode", deviceMode, "SamplingClock", 4,
                "BufferSize", Samples, "BufferSizeIndex", 0, "FftBufferSize", 0, "SpeedTolerance", 0,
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
        /// Raw counts of a signal whose vector at the rotor frequency is v (units):
        /// x(k) = 2 · CountsPerUnit · (Re v · cos kφ + Im v · sin kφ).
        /// </summary>
        private static short[] Signal(Complex v)
        {
            double phi = 2 * Math.PI * Revolutions / Samples;
            return Enumerable.Range(0, Samples)
                .Select(k => (short)Math.Round(2 * CountsPerUnit * (v.real * Math.Cos(k * phi) + v.imaginary * Math.Sin(k * phi))))
                .ToArray();
        }

        private static byte[] BigEndian(params short[] counts)
        {
            return counts.SelectMany(c => new[] { (byte)(c >> 8), (byte)c }).ToArray();
        }

        /// <summary>
        /// One capture as the device answers it: status 5 (data ready), the two RAM banks over
        /// EP6, then the sync address and count. Returns the run stored in History.
        /// </summary>
        private Measure Capture(OptionBag options, short[] a, short[] b)
        {
            device.ControlEndPt.Queue(5);
            device.EndPointOf(0x86).Queue(BigEndian(a));
            device.EndPointOf(0x86).Queue(BigEndian(b));
            device.ControlEndPt.Queue(BigEndian(Samples));
            device.ControlEndPt.Queue(BigEndian(Revolutions));
            HardwareContext context = new HardwareContext { HardwareOptions = options, LocalEventAggregator = new EventAggregator() };
            using (ManualResetEventSlim completed = new ManualResetEventSlim())
            {
                context.LocalEventAggregator.GetEvent<CaptureCompleted>().Subscribe(e => completed.Set(), ThreadOption.PublisherThread, true);
                Assert.True(hardware.MeasurementCapture(context));
                Assert.True(completed.Wait(10000));
            }
            return hardware.History[options.IntOption("VibroMeasurementNumber")];
        }

        private Measure Capture(OptionBag options, Complex a, Complex b)
        {
            return Capture(options, Signal(a), Signal(b));
        }

        private static Complex Polar(double magnitude, int degrees)
        {
            return new Complex().ToComplex(magnitude, degrees);
        }

        [Fact]
        public void CaptureTurnsTheDeviceBytesIntoBothChannelsAndTheKeyPhasorValues()
        {
            short[] a = Signal(Polar(1.5, 60));
            short[] b = Enumerable.Repeat((short)1000, Samples).ToArray();
            b[7] = short.MinValue;

            Measure run = Capture(Options(0), a, b);

            Assert.Same(run, hardware.History[0]);
            Assert.Equal(a.Select(c => c * Gain5V), run.AnalogBuffer[0]);
            Assert.Equal(b.Select(c => c * Gain1V), run.AnalogBuffer[1]);
            Assert.Equal(new[] { false, true }, run.AnalogOverRange);
            Assert.Equal(10000, run.SamplingRate);
            BalanceExtraData extra = (BalanceExtraData)run.ExtraData;
            Assert.Equal(new object[] { Samples, Revolutions, 1, 10.0 },
                         new object[] { extra.SyncAddress, extra.SyncCount, extra.PlanesCount, extra.MassTest });
            // The capture parameters went out first: rate index 4, buffer index 0, gains 0 and 2,
            // speed tolerance 0; then Run (0x0101).
            CyTransfer[] sent = device.ControlEndPt.Written.Where(t => t.ReqCode == 0xBC).ToArray();
            Assert.Equal(new byte[] { 4, 0, 0, 2, 0 }, sent.Single(t => t.Value == 0x0102).Data);
            Assert.Contains(sent, t => t.Value == 0x0101);

            // The key phasor gives the speed: 10000 · 4 / 400 = 100 Hz; the plane vector is
            // 1.5∠60° units of 4000 counts: 1.5 · 4000 · 5000 / 32767 = 915.5 mV.
            BalanceCalculation.Measurement initial = new BalanceCalculation(hardware).MeasurementsGet(0)[0];
            Assert.Equal(new[] { 100.0, 6000.0 }, initial.Speed);
            Assert.Equal(60, initial.Angle);
            Assert.Equal(1.5 * CountsPerUnit * Gain5V, initial.Vibration[0], 0);
            Assert.Equal(1.5 * CountsPerUnit * Gain5V / 100, initial.Vibration[1], 2);
        }

        [Theory]
        [InlineData(PlaceType.Light, 270)]
        [InlineData(PlaceType.Heavy, 90)]
        public void OnePlaneCorrectionFromTwoCapturedRuns(PlaceType place, int correctionAngle)
        {
            // Initial run mt = 1.5∠60°; the 10 g trial mass at 0° adds its influence
            // a = 0.5∠-30°, so the trial run reads mti = mt + a. The unbalance in trial masses is
            // u = mt / a = (1.5 / 0.5)∠(60° + 30°) = 3∠90° (the heavy place): 30 g go at 270°
            // when they are added at the light place, or come off at 90°.
            Complex mt = Polar(1.5, 60), a = Polar(0.5, -30);
            BalanceCalculation calculation = new BalanceCalculation(hardware);
            Capture(Options(0, place: place), mt, new Complex());
            calculation.MeasurementsGet(0);
            Capture(Options(1, place: place), mt + a, new Complex());
            calculation.MeasurementsGet(1);

            BalanceCalculation.Measurement result = calculation.MeasurementsGet(2)[0];

            Assert.Equal(MeasurementTypeEnum.Result, result.MeasurementType);
            Assert.Equal(correctionAngle, result.Angle);
            Assert.Equal(3, result.Ratio, 3);
            Assert.Equal(30, result.Ratio * ((BalanceExtraData)hardware.History[0].ExtraData).MassTest, 2);
            // One plane of the 10 kg G6.3 rotor at 50 rev/s allows 200.5 g·mm / 2 at 100 mm, 1 g.
            Assert.False(result.IsIso1940);
        }

        [Fact]
        public void TwoPlaneCorrectionFromThreeCapturedRuns()
        {
            // Influence of the trial mass in A: a11 = i on A, a12 = -0.5i on B; in B: a21 = 0.5 on
            // A, a22 = 1 on B. Unbalance u1 = -2i, u2 = 1 + i gives the initial run
            // mt1 = a11·u1 + a21·u2 = 2.5 + 0.5i and mt2 = a12·u1 + a22·u2 = i.
            // By hand: det = a11·a22 - a21·a12 = 1.25i; u1 = (a22·mt1 - a21·mt2) / det = -2i,
            // u2 = (a11·mt2 - a12·mt1) / det = (-1.25 + 1.25i) / 1.25i = 1 + i. Added at the light
            // place: 2 trial masses at 90° in A, √2 at 225° in B.
            Complex a11 = new Complex(0, 1), a12 = new Complex(0, -0.5), a21 = new Complex(0.5, 0), a22 = new Complex(1, 0);
            Complex mt1 = new Complex(2.5, 0.5), mt2 = new Complex(0, 1);
            BalanceCalculation calculation = new BalanceCalculation(hardware);
            Capture(Options(0, deviceMode: 1), mt1, mt2);
            calculation.MeasurementsGet(0);
            Capture(Options(1, deviceMode: 1), mt1 + a11, mt2 + a12);
            calculation.MeasurementsGet(1);
            Capture(Options(2, deviceMode: 1), mt1 + a21, mt2 + a22);
            calculation.MeasurementsGet(2);

            BalanceCalculation.Measurement[] result = calculation.MeasurementsGet(3);

            Assert.Equal(2, ((BalanceExtraData)hardware.History[0].ExtraData).PlanesCount);
            Assert.Equal(MeasurementTypeEnum.Result, result[1].MeasurementType);
            Assert.Equal(new[] { 90, 225 }, new[] { result[0].Angle, result[1].Angle });
            Assert.Equal(2, result[0].Ratio, 3);
            Assert.Equal(Math.Sqrt(2), result[1].Ratio, 3);
        }

        [Theory]
        [InlineData(false, 0.4)]
        [InlineData(true, 0.5)]
        public void Iso1940LimitsFromTheRotorOptionsOfTheRun(bool massCenterKnown, double share)
        {
            // Type C (two-plane) rotor: U = 1000·10·6.3/(2π·50) = 200.5 g·mm. With the centre
            // unknown the least of the four bounds is 0.4·U, with it at s = 150 mm 0.5·U (see
            // BalanceTests); per plane over the radii dA = 100 mm and dB = 50 mm.
            OptionBag options = Options(0, deviceMode: 1);
            options.SetOption("RotorType", RotorType.Rotor2P);
            options.SetOption("RotorMassCenter", massCenterKnown);
            Capture(options, new Complex(), new Complex());
            BalanceIso1940Calculation iso = new BalanceIso1940Calculation(hardware);
            double u = 1000 * 10 * 6.3 / (2 * Math.PI * 50);

            Assert.True(iso.Get(0, share * u / 100 - 0.01));

            Assert.Equal(share * u / 100, iso.MaxPlaneDisbalance[0], 9);
            Assert.Equal(share * u / 50, iso.MaxPlaneDisbalance[1], 9);
            Assert.False(iso.Get(1, share * u / 50 + 0.01));
        }

        [Fact]
        public void ClearingTheTrimRunsKeepsTheInitialAndTrialRuns()
        {
            // One plane: the initial run (slot 0), the trial run (1), then two trim runs (2, 3).
            for (int run = 0; run < 4; run++)
                Capture(Options(run), Polar(1, 10 * run), new Complex());
            Measure initial = hardware.History[0], trial = hardware.History[1];

            hardware.VibroSessionClear(true);
            Assert.Equal(new[] { initial, trial }, hardware.History);

            hardware.VibroSessionClear(false);
            Assert.Equal(new Measure[] { null }, hardware.History);
            // The next session starts again in slot 0.
            Measure first = Capture(Options(0), Polar(1, 0), new Complex());
            Assert.Same(first, Assert.Single(hardware.History));
        }

        [Fact]
        public void SessionSavedWithAnUncapturedRunAndLoadedBack()
        {
            Capture(Options(0), Polar(1.5, 60), new Complex());
            // The second run is taken with sensor 1 on plane A; the first keeps its sensor 0.
            OptionBag second = Options(1);
            second.SetOption("SensorA", 1);
            Capture(second, Polar(1, 20), Polar(0.5, 200));
            Assert.Equal(new[] { 0, 1 }, hardware.History.Select(m => ((BalanceExtraData)m.ExtraData).PlaneSensor[0]));
            BalanceCalculation calculation = new BalanceCalculation(hardware);
            calculation.MeasurementsGet(0);
            calculation.MeasurementsGet(1);
            // The next run is selected but not captured: History holds a null slot for it.
            hardware.DecodeOptions(Options(2));
            Assert.Equal(3, hardware.History.Count);
            Assert.Null(hardware.History[2]);
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string path = Path.Combine(dir, "Session01.ses");
                int devMode = Options(0).IntItemOption("DeviceMode", hardware, OptionListKey.olkDeviceMode);
                ISessionFileHandle session = VibroDaqSessionFileHandle.Touch(path, devMode);
                session.Description = "rotor 7";
                session.Save(hardware.History);

                ISessionFileHandle reopened = VibroDaqSessionFileHandle.Open(path);
                IList<Measure> loaded = reopened.Load(hardware);

                Assert.Equal(new object[] { "VibroDAQ", (int)DeviceModeType.dmtBasicAx2Dx0Rx2Pl1, 2u, "rotor 7" },
                             new object[] { reopened.Device, reopened.DevMode, reopened.MeasurementsNumber, reopened.Description });
                Assert.Equal(2, loaded.Count);
                for (int n = 0; n < 2; n++)
                {
                    Measure saved = hardware.History[n];
                    BalanceExtraData savedExtra = (BalanceExtraData)saved.ExtraData, extra = (BalanceExtraData)loaded[n].ExtraData;
                    Assert.Equal(saved.AnalogBuffer, loaded[n].AnalogBuffer);
                    Assert.Equal(new object[] { 10000.0, Samples, n, Samples, Revolutions, 10.0, PlaceType.Light },
                                 new object[] { loaded[n].SamplingRate, loaded[n].BufferSize, extra.MeasurementNumber,
                                                extra.SyncAddress, extra.SyncCount, extra.MassTest, extra.MassPlace });
                    Assert.Equal(savedExtra.BalanceVector, extra.BalanceVector);
                    Assert.Equal(savedExtra.PlaneSensor, extra.PlaneSensor);
                    Assert.Equal(n, loaded[n].CaptureOptions.IntOption("VibroMeasurementNumber"));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ServiceTestsEchoThroughTheDevice()
        {
            // The I²C interface test writes the byte with 0x010A and reads it back.
            device.ControlEndPt.Queue(0x5A);
            string info = "InterfaceI2cTest";
            Assert.True(hardware.RunTest(s => { }, ref info, 0x5A));
            Assert.Equal(new byte[] { 0x5A }, device.ControlEndPt.Written.Single(t => t.Value == 0x010A).Data);

            // A different byte back fails the test.
            device.ControlEndPt.Queue(0x00);
            info = "InterfaceI2cTest";
            Assert.False(hardware.RunTest(s => { }, ref info, 0x5A));

            // The service actions: the LCD firmware goes over EP2 behind 32 KiB of 0xFF (GPIF
            // address 0x2D, +0x80 for a write), then its length with 0x0103; the SPI flash erase
            // is command 0x0111.
            IVibroHardware vibro = hardware;
            string image = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(image, new byte[] { 1, 2, 3 });
                Assert.True(vibro.RunAction(image, s => { }, Hardware.HardwareActionLcdFimrwareWrite));
            }
            finally
            {
                File.Delete(image);
            }
            byte[] sentImage = Assert.Single(device.EndPointOf(0x02).Written).Data;
            Assert.Equal(Enumerable.Repeat((byte)0xFF, 32768).Concat(new byte[] { 1, 2, 3 }), sentImage);
            Assert.Contains(device.ControlEndPt.Written, t => t.ReqCode == 0xB9 && t.Data.SequenceEqual(new byte[] { 0xAD }));
            Assert.Equal(new byte[] { 3, 0 }, device.ControlEndPt.Written.Single(t => t.ReqCode == 0xBC && t.Value == 0x0103).Data);
            Assert.True(vibro.RunAction(null, s => { }, Hardware.HardwareActionFlashSpiChipErase));
            Assert.Equal(0x0111, device.ControlEndPt.Written.Last().Value);

            // An unplugged device fails it too; outside a capture there is no status line to
            // report the USB error on.
            USBDeviceList.Detach(device);
            info = "StatusLinesTest";
            Assert.False(hardware.RunTest(s => { }, ref info, 3));
        }
    }
}
