using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CyUSB;
using Infrastructure;
using Infrastructure.Calculations;
using Infrastructure.Calculations.Enums;
using Infrastructure.Events;
using Infrastructure.Interfaces;
using Infrastructure.MeasureExtraData;
using Microsoft.Practices.Prism.Events;
using VibroDAQ.Hardware;
using VibroDAQ.SessionFileHandles;
using Xunit;
using static DAQ.Tests.TestDevice;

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
            Sensors();
            // Setting the device reads its (empty) info block from the EEPROM.
            device.ControlEndPt.Queue(new byte[0x800]);
            hardware = new Hardware(new DeviceInfo(device));
            device.ControlEndPt.Clear();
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
        private Measure Capture(OptionBag options, short[] a, short[] b, short syncAddress = Samples, short syncCount = Revolutions)
        {
            device.ControlEndPt.Queue(5);
            device.EndPointOf(0x86).Queue(BigEndian(a));
            device.EndPointOf(0x86).Queue(BigEndian(b));
            device.ControlEndPt.Queue(BigEndian(syncAddress));
            device.ControlEndPt.Queue(BigEndian(syncCount));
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

            OptionBag options = VibroOptions(0);
            options.SetOption("AveragesCount", 2);

            Measure run = Capture(options, a, b);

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
            BalanceCalculation calculation = new BalanceCalculation(hardware);
            BalanceCalculation.Measurement initial = calculation.MeasurementsGet(0)[0];
            Assert.Equal(new[] { 100.0, 6000.0 }, initial.Speed);
            Assert.Equal(60, initial.Angle);
            Assert.Equal(1.5 * CountsPerUnit * Gain5V, initial.Vibration[0], 0);
            Assert.Equal(1.5 * CountsPerUnit * Gain5V / 100, initial.Vibration[1], 2);

            // Two averages: the run captured again, now at 1.5∠0°, reads as the mean of its last
            // two captures, 1.5·cos 30°∠30°.
            Capture(options, Signal(Polar(1.5, 0)), b);
            BalanceCalculation.Measurement averaged = calculation.MeasurementsGet(0)[0];
            Assert.Equal(30, averaged.Angle);
            Assert.Equal(1.5 * Math.Cos(Math.PI / 6) * CountsPerUnit * Gain5V, averaged.Vibration[0], 0);
        }

        [Theory]
        [InlineData(PlaceType.Light, 270)]
        [InlineData(PlaceType.Heavy, 90)]
        public void OnePlaneCorrectionFromTwoCapturedRunsThenATrimRun(PlaceType place, int correctionAngle)
        {
            // Initial run mt = 1.5∠60°; the 10 g trial mass at 0° adds its influence
            // a = 0.5∠-30°, so the trial run reads mti = mt + a. The unbalance in trial masses is
            // u = mt / a = (1.5 / 0.5)∠(60° + 30°) = 3∠90° (the heavy place): 30 g go at 270°
            // when they are added at the light place, or come off at 90°.
            // The rotor carries a balancing head of two masses (HeadPoints).
            Complex mt = Polar(1.5, 60), a = Polar(0.5, -30);
            OptionBag Run(int n)
            {
                OptionBag o = VibroOptions(n, place: place);
                o.SetOption("HeadPoints", 2);
                return o;
            }
            BalanceCalculation calculation = new BalanceCalculation(hardware);
            Capture(Run(0), mt, new Complex());
            calculation.MeasurementsGet(0);
            Capture(Run(1), mt + a, new Complex());
            calculation.MeasurementsGet(1);

            BalanceCalculation.Measurement result = calculation.MeasurementsGet(2)[0];

            Assert.Equal(MeasurementTypeEnum.Result, result.MeasurementType);
            Assert.Equal(correctionAngle, result.Angle);
            Assert.Equal(3, result.Ratio, 3);
            Assert.Equal(30, result.Ratio * ((BalanceExtraData)hardware.History[0].ExtraData).MassTest, 2);
            // One plane of the 10 kg G6.3 rotor at 50 rev/s allows 200.5 g·mm / 2 at 100 mm, 1 g.
            Assert.False(result.IsIso1940);
            // For the trial run the head's two masses were turned in by 45° each: one trial mass
            // is their resultant 90° apart, √2 masses. 3 trial masses, 4.24 masses, are beyond two.
            Assert.False(result.BalanceAnglesValid);

            // The trim run (history slot 2) after the correction: 0.05∠90° trial masses are left,
            // read as a·0.05∠90° = 0.025∠60°, 1.67 % of the initial run; 0.5 g at the same place
            // is within the 1 g allowed.
            Capture(Run(2), Polar(0.025, 60), new Complex());
            BalanceCalculation.Measurement trim = calculation.MeasurementsGet(3)[0];
            Assert.Equal(MeasurementTypeEnum.Tunning, trim.MeasurementType);
            Assert.Equal(correctionAngle, trim.Angle);
            Assert.Equal(0.05, trim.Ratio, 3);
            Assert.Equal(100 * 0.025 / 1.5, trim.Disbalance, 2);
            Assert.True(trim.IsIso1940);
            // 0.05 trial masses need a head resultant 2·cos(δ/2) = 0.05·√2: the two masses stand
            // δ = 175.9° apart about the correction angle.
            Assert.Equal(new[] { correctionAngle - 88, correctionAngle + 88, 0, 0 }, trim.HeadPointAngles);
        }

        [Fact]
        public void TwoPlaneCorrectionFromThreeCapturedRuns()
        {
            // Influence of the trial mass in A: a11 = i on A, a12 = -0.5i on B; in B: a21 = 0.5 on
            // A, a22 = 1 on B. Unbalance u1 = -2i, u2 = 1 + i gives the initial run
            // mt1 = a11·u1 + a21·u2 = 2.5 + 0.5i and mt2 = a12·u1 + a22·u2 = i.
            // By hand: det = a11·a22 - a21·a12 = 1.25i; u1 = (a22·mt1 - a21·mt2) / det = -2i,
            // u2 = (a11·mt2 - a12·mt1) / det = (-1.25 + 1.25i) / 1.25i = 1 + i. Added at the light
            // place: 2 trial masses at 90° in A, √2 at 225° in B. Split over three positions 120°
            // apart (VectorSplitCount), each goes to its two neighbours by the sine rule: A's
            // 2∠90° to 2·sin 30°/sin 120° at 0° and 2·sin 90°/sin 120° at 120°.
            Complex a11 = new Complex(0, 1), a12 = new Complex(0, -0.5), a21 = new Complex(0.5, 0), a22 = new Complex(1, 0);
            Complex mt1 = new Complex(2.5, 0.5), mt2 = new Complex(0, 1);
            OptionBag Run(int n)
            {
                OptionBag o = VibroOptions(n, deviceMode: 1);
                o.SetOption("VectorSplitCount", 3);
                return o;
            }
            BalanceCalculation calculation = new BalanceCalculation(hardware);
            Capture(Run(0), mt1, mt2);
            calculation.MeasurementsGet(0);
            Capture(Run(1), mt1 + a11, mt2 + a12);
            calculation.MeasurementsGet(1);
            Capture(Run(2), mt1 + a21, mt2 + a22);
            calculation.MeasurementsGet(2);

            BalanceCalculation.Measurement[] result = calculation.MeasurementsGet(3);

            Assert.Equal(2, ((BalanceExtraData)hardware.History[0].ExtraData).PlanesCount);
            Assert.Equal(MeasurementTypeEnum.Result, result[1].MeasurementType);
            Assert.Equal(new[] { 90, 225 }, new[] { result[0].Angle, result[1].Angle });
            Assert.Equal(2, result[0].Ratio, 3);
            Assert.Equal(Math.Sqrt(2), result[1].Ratio, 3);
            Func<double, double> sin = degrees => Math.Sin(degrees * Math.PI / 180);
            Assert.Equal(new[] { 0, 120 }, result[0].VectorComponentAngle);
            Assert.Equal(new[] { 120, 240 }, result[1].VectorComponentAngle);
            Assert.Equal(2 * sin(30) / sin(120), result[0].VectorComponentRatio[0], 3);
            Assert.Equal(2 * sin(90) / sin(120), result[0].VectorComponentRatio[1], 3);
        }

        [Theory]
        [InlineData(false, 0.4)]
        [InlineData(true, 0.5)]
        public void Iso1940LimitsFromTheRotorOptionsOfTheRun(bool massCenterKnown, double share)
        {
            // Type C (two-plane) rotor: U = 1000·10·6.3/(2π·50) = 200.5 g·mm. The bounds are
            // c1·l·U / (l - a ± (l - a - b)) and c2·l·U / (a ± (a + b)) with a = b = 100 and
            // l = 400 mm. With the centre unknown (c1 = 1, c2 = 0.5) the least is 200U/500 = 0.4·U;
            // with it at s = 150 mm, c1 = (s - a)/(a + b - s) = 1 and c2 = 1 - s/l = 0.625, it is
            // 0.5·U. Per plane over the radii dA = 100 mm and dB = 50 mm.
            OptionBag options = VibroOptions(0, deviceMode: 1);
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
        public void Iso1940GivesASinglePlaneRotorTheWholeLimit()
        {
            // U = 1000·10·6.3/(2π·50) = 200.5 g·mm, all of it over the radius dA = 100 mm.
            Capture(VibroOptions(0), new Complex(), new Complex());
            BalanceIso1940Calculation iso = new BalanceIso1940Calculation(hardware);

            Assert.True(iso.Get(0, 0));
            Assert.Equal(1000 * 10 * 6.3 / (2 * Math.PI * 50) / 100, iso.MaxPlaneDisbalance[0], 9);
        }

        [Fact]
        public void ClearingTheTrimRunsKeepsTheInitialAndTrialRuns()
        {
            // One plane: the initial run (slot 0), the trial run (1), then two trim runs (2, 3).
            for (int run = 0; run < 4; run++)
                Capture(VibroOptions(run), Polar(1, 10 * run), new Complex());
            Measure initial = hardware.History[0], trial = hardware.History[1];

            hardware.VibroSessionClear(true);
            Assert.Equal(new[] { initial, trial }, hardware.History);

            hardware.VibroSessionClear(false);
            Assert.Equal(new Measure[] { null }, hardware.History);
            // The next session starts again in slot 0.
            Measure first = Capture(VibroOptions(0), Polar(1, 0), new Complex());
            Assert.Same(first, Assert.Single(hardware.History));
            // A run taken two slots on gets its slot, with an empty one before it.
            Measure skipped = Capture(VibroOptions(2), Polar(1, 0), new Complex());
            Assert.Equal(new[] { first, null, skipped }, hardware.History);
        }

        [Fact]
        public void TrimTakenAgainAfterClearingTheTrimsIsStoredAndEvaluated()
        {
            // One plane: the initial run 1∠0° (slot 0), the trial run (1), a trim run (2).
            BalanceCalculation calculation = new BalanceCalculation(hardware);
            for (int run = 0; run < 3; run++)
            {
                Capture(VibroOptions(run), Polar(1, 10 * run), new Complex());
                calculation.MeasurementsGet(run == 2 ? 3 : run);
            }
            hardware.VibroSessionClear(true);

            Measure trim = Capture(VibroOptions(2), Polar(0.5, 40), new Complex());

            Assert.Same(trim, hardware.History[2]);
            BalanceCalculation.Measurement evaluated = calculation.MeasurementsGet(3)[0];
            Assert.Equal(MeasurementTypeEnum.Tunning, evaluated.MeasurementType);
            Assert.Equal(50, evaluated.Disbalance, 2);
        }

        [Fact]
        public void VectorAveragesStartAgainWhenTheEvaluatedRunChanges()
        {
            // 50 mV at the 5 V gain, in units of CountsPerUnit counts.
            double mV50 = 50 / (CountsPerUnit * Gain5V);
            OptionBag Run(int n)
            {
                OptionBag o = VibroOptions(n);
                o.SetOption("AveragesCount", 3);
                return o;
            }
            BalanceCalculation calculation = new BalanceCalculation(hardware);
            Capture(Run(0), Polar(3 * mV50, 60), new Complex());
            calculation.MeasurementsGet(0);

            // The trial run's first capture reads as itself; the result row (2) is evaluated
            // after it, as the balance page does, and the trial run's next capture averages
            // with its first: 50·cos 10° mV at 210°.
            Capture(Run(1), Polar(mV50, 200), new Complex());
            BalanceCalculation.Measurement trial = calculation.MeasurementsGet(1)[0];
            Assert.Equal(new object[] { 200, 50.0 }, new object[] { trial.Angle, Math.Round(trial.Vibration[0], 2) });
            calculation.MeasurementsGet(2);
            Capture(Run(1), Polar(mV50, 220), new Complex());
            trial = calculation.MeasurementsGet(1)[0];
            Assert.Equal(new object[] { 210, Math.Round(50 * Math.Cos(Math.PI / 18), 2) }, new object[] { trial.Angle, Math.Round(trial.Vibration[0], 2) });
        }

        [Fact]
        public void TwentyHertzRateGivesTheRotorSpeedOfOneTurnIn200Samples()
        {
            // Entry 12 of the sampling rates is "20 Hz": 20 · 1 / 200 = 0.1 Hz.
            OptionBag options = VibroOptions(0);
            options.SetOption("SamplingClock", 12);

            Measure run = Capture(options, Signal(Polar(1, 0)), new short[Samples], 200, 1);

            Assert.Equal(20, run.SamplingRate);
            Assert.Equal(0.1, new BalanceCalculation(hardware).MeasurementsGet(0)[0].Speed[0], 9);
        }

        [Fact]
        public void CheckedSensorsAreSentToTheDevice()
        {
            // Sensors 0 and 2 checked (setup command 103): a display text, their 64-byte records
            // into RAM bank 7 (GPIF write 0x23D, EP2), then 0x112 with the record count.
            SensorDB sensors = CommonServiceLocator.ServiceLocator.Current.GetInstance<SensorDB>();
            sensors.Add(new Sensor("V1", "velocity probe", 20, 4, SensorTypeType.sttV));

            ((IVibroHardware)hardware).FlashSpiSensorsDataBaseSend(new[] { 0, 2, -1, -1 });

            IList<CyTransfer> control = device.ControlEndPt.Written;
            Assert.StartsWith(Infrastructure.Resources.Strings.LcdC8051F122writingTxt + "\0", System.Text.Encoding.ASCII.GetString(control.First(t => t.Value == 0x10c).Data));
            Assert.Contains(control, t => t.ReqCode == 0xB9 && t.Data.SequenceEqual(new byte[] { 0x3D + 0x80 }));
            byte[] records = device.EndPointOf(0x02).Written.Single().Data;
            Assert.Equal(128, records.Length);
            Func<int, int, string> text = (at, length) => System.Text.Encoding.ASCII.GetString(records, at, length).TrimEnd('\0');
            Assert.Equal(new object[] { "A1", "accelerometer", 100f, 0f, (byte)SensorTypeType.sttA },
                         new object[] { text(0, 24), text(24, 24), BitConverter.ToSingle(records, 48), BitConverter.ToSingle(records, 52), records[56] });
            Assert.Equal(new object[] { "V1", "velocity probe", 20f, 4f, (byte)SensorTypeType.sttV },
                         new object[] { text(64, 24), text(88, 24), BitConverter.ToSingle(records, 112), BitConverter.ToSingle(records, 116), records[120] });
            Assert.Equal(new byte[] { 2 }, control.Last().Data);
            Assert.Equal(0x112, control.Last().Value);
        }

        [Fact]
        public void SessionSavedWithAnUncapturedRunAndLoadedBack()
        {
            Capture(VibroOptions(0), Polar(1.5, 60), new Complex());
            // The second run is taken with sensor 1 on plane A; the first keeps its sensor 0.
            OptionBag second = VibroOptions(1);
            second.SetOption("SensorA", 1);
            Capture(second, Polar(1, 20), Polar(0.5, 200));
            Assert.Equal(new[] { 0, 1 }, hardware.History.Select(m => ((BalanceExtraData)m.ExtraData).PlaneSensor[0]));
            BalanceCalculation calculation = new BalanceCalculation(hardware);
            calculation.MeasurementsGet(0);
            calculation.MeasurementsGet(1);
            // The next run is selected but not captured: History holds a null slot for it.
            hardware.DecodeOptions(VibroOptions(2));
            Assert.Equal(3, hardware.History.Count);
            Assert.Null(hardware.History[2]);
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string path = Path.Combine(dir, "Session01.ses");
                int devMode = VibroOptions(0).IntItemOption("DeviceMode", hardware, OptionListKey.olkDeviceMode);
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

                // A new session over the longer file reads none of the old file's bytes.
                VibroDaqSessionFileHandle touched = (VibroDaqSessionFileHandle)VibroDaqSessionFileHandle.Touch(path, devMode);
                Assert.Equal(new[] { 0, 0 }, new[] { touched.Head, touched.VectorComponents });
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ServiceTestAndActionGoThroughTheDevice()
        {
            // The I²C interface test writes the byte with 0x010A and passes when it reads it back.
            device.ControlEndPt.Queue(0x5A);
            string info = "InterfaceI2cTest";
            Assert.True(hardware.RunTest(s => { }, ref info, 0x5A));
            Assert.Equal(new byte[] { 0x5A }, device.ControlEndPt.Written.Single(t => t.Value == 0x010A).Data);

            // The SPI flash erase action is command 0x0111.
            Assert.True(((IVibroHardware)hardware).RunAction(null, s => { }, Hardware.HardwareActionFlashSpiChipErase));
            Assert.Equal(0x0111, device.ControlEndPt.Written.Last().Value);

            // An unplugged device fails a test; outside a capture there is no status line to
            // report the USB error on.
            USBDeviceList.Detach(device);
            info = "StatusLinesTest";
            Assert.False(hardware.RunTest(s => { }, ref info, 3));
        }

        [Fact]
        public void TheNewHardwareStopsTheDevice()
        {
            device.ControlEndPt.Queue(new byte[0x800]);
            Assert.True(new HardwareNew(new DeviceInfo(device)).StopCapture());
            Assert.Equal(185, device.ControlEndPt.Written.Last().ReqCode);
        }
    }
}
