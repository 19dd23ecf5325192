using System;
using System.Collections.Generic;
using Infrastructure;
using Infrastructure.Calculations;
using Infrastructure.Interfaces;
using Infrastructure.MeasureExtraData;

namespace DAQ.Tests
{
    /// <summary>
    /// The capture side of the VibroDAQ hardware that the balance code and Measure read: the
    /// run history, the channel counts and gains, and the sampling-rate and FFT-length lists.
    /// (The program's hardware lives in the VibroDAQ module, which does not load here.)
    /// </summary>
    internal class RunHistory : IHardware
    {
        // 400 samples spanning 4 revolutions at 10 kHz: the rotor turns at 10000 · 4 / 400 = 100 Hz.
        internal const int Samples = 400;
        internal const int Revolutions = 4;

        public RunHistory()
        {
            FrozenOptions = new OptionBag();
            FrozenOptions.SetOption("IsLogger", false);
            FrozenOptions.SetOption("LogFFTDisable", false);
            FrozenOptions.SetOption("FftBufferSize", 0);
            FrozenOptions.SetOption("SamplingClock", 0);
            FrozenOptions.SetOption("AnalogFftWindow", 0, 0);
            FrozenOptions.SetOption("AnalogFftWindow", 1, 0);
        }

        public List<Measure> History { get; } = new List<Measure>();
        public OptionBag FrozenOptions { get; set; }
        public int BufferSize { get; set; } = Samples;
        public int AnalogChannelCount { get { return 2; } }
        public double[] SaturationHigh { get { return new double[2]; } }
        public double[] SaturationLow { get { return new double[2]; } }
        public double[] Gain { get { return new double[] { 1, 1 }; } }
        public int DigitalChannelCount { get { return 0; } }
        public int PGchannelCount { get { return 0; } }
        public int MeasurementNumber { get { return History.Count - 1; } }

        public OptionList GetOptionList(OptionListKey holk, object arg, bool forceclone = false)
        {
            if (holk == OptionListKey.olkSamplingRates)
                return new OptionList(new[] { new OptionItem(holk, 10, "10 kHz", Tuple.Create(10000, 1)) });
            return new OptionList(new[] { new OptionItem(holk, 10, "256", 256) });
        }

        public List<double[]> AnalogBuffer { get { throw new NotSupportedException(); } }
        public int DigitalBufferLength { get { throw new NotSupportedException(); } }
        public bool IsCaptureRunning { get { throw new NotSupportedException(); } }
        public bool IsCaptureRunningThread { get { throw new NotSupportedException(); } }
        public bool IsCaptureAborting { get { throw new NotSupportedException(); } }
        public bool IsForceTriggerRequested { get { throw new NotSupportedException(); } }
        public void AddMeasurementFromSession(int measurementNumber, Measure hist, HardwareContext hwc) { throw new NotSupportedException(); }
        public bool StopCapture(HardwareContext hc) { throw new NotSupportedException(); }
        public bool MeasurementCapture(HardwareContext hc) { throw new NotSupportedException(); }
        public bool ForceTrigger(HardwareContext hc) { throw new NotSupportedException(); }
        public void SetTriggerLevel(HardwareContext hc, int TriggerLevel) { throw new NotSupportedException(); }
        public OptionBag GetDefaultOptions() { throw new NotSupportedException(); }
        public object GetOption(OptionKey hok, object arg = null) { throw new NotSupportedException(); }
        public bool DecodeOptions(OptionBag bag) { throw new NotSupportedException(); }
        public int GetOptionListWorkMode(OptionListKey holk, object arg) { throw new NotSupportedException(); }
        public bool UpgradeOptionsOk(OptionBag bag, int filever, int currentver) { return filever < currentver; }
        public LoggerState GetLoggerState() { throw new NotSupportedException(); }
        public void ConvertBuffer(OptionBag opts, int[] rawData, int ramSize, double gain0, double gain1, bool isDemo, int devMode, bool logview, Measure measure) { throw new NotSupportedException(); }
        public bool RunTest(Action<string> progress, ref string TestInfo, params object[] TestParameters) { throw new NotSupportedException(); }
        public Measure GetMeasure() { throw new NotSupportedException(); }

        /// <summary>
        /// Records a run, with the run's settings, whose plane signals have the given vectors
        /// at the rotor frequency: x(k) = 2·(Re v·cos kφ + Im v·sin kφ), whose Fourier
        /// coefficient is v.
        /// </summary>
        public BalanceExtraData AddRun(BalanceExtraData extra, params Complex[] planes)
        {
            extra.MeasurementNumber = History.Count;
            extra.SyncCount = Revolutions;
            extra.SyncAddress = Samples;
            extra.PlanesCount = planes.Length;
            Measure m = new Measure(this, extra);
            double phi = 2 * Math.PI * Revolutions / Samples;
            for (int p = 0; p < 2; p++)
            {
                Complex v = p < planes.Length ? planes[p] : new Complex(0, 0);
                m.AnalogBuffer[p] = new double[Samples];
                for (int k = 0; k < Samples; k++)
                    m.AnalogBuffer[p][k] = 2 * (v.real * Math.Cos(k * phi) + v.imaginary * Math.Sin(k * phi));
            }
            History.Add(m);
            return extra;
        }
    }
}
