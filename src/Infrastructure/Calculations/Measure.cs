using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Interfaces;

namespace Infrastructure.Calculations
{
    /// <summary>
    /// object representing single measurement
    /// </summary>
    public class Measure
    {
        public readonly object ExtraData;
        public double[] SaturationLow = null;
        public double[] SaturationHigh = null;
        // analog and digital buffers of measurement data
        public List<double[]> AnalogBuffer = null;
        List<double[]> FftBuffers = null;
        List<double[]> FftWindowBuffers = null;
        public List<Int32[]> DigitalBuffer = null;
        // data for FFT-calculation
        double[] AnalogSignalFrequency = null;
        List<FftWindowType> FFTWindowKind = null;
        List<bool> FftWindowReady = null;
        public double[] Gain = null;// Analog gain
        public OptionBag CaptureOptions;
        // copy of other Measure info
        public int BufferSize;
        public int AnalogChannelsCount;
        public int DigitalChannelsCount;
        public int PGChannelsCount;
        public bool[] AnalogOverRange = null;

        /// <summary>
        /// Copies counts, saturation limits and gain from the hardware so the capture keeps its own
        /// values if the hardware settings change later. Every analog slot starts as null and has
        /// to be filled before any calculation reads it.
        /// </summary>
        public Measure(IHardware hardwareBase, object extraData = null)
        {
            ExtraData = extraData;
            this.UsedHardware = hardwareBase;
            this.BufferSize = hardwareBase.BufferSize;
            this.DigitalChannelsCount = hardwareBase.DigitalChannelCount;
            this.PGChannelsCount = hardwareBase.PGchannelCount;
            this.CaptureOptions = hardwareBase.FrozenOptions;
            // digital data buffer - one 32-bit value for 16-bit digital channels and PG sequence channels
            DigitalBuffer = new List<int[]>();
            // analog data buffers
            AnalogBuffer = new List<double[]>(hardwareBase.AnalogChannelCount);
            for (int i = 0; i < hardwareBase.AnalogChannelCount; i++)
            {
                // Placeholder so the list index matches the channel number; the sample array is
                // attached later.
                AnalogBuffer.Add(null);
            }
            // copy global hardware saturation and gain values
            SaturationHigh = new double[hardwareBase.SaturationHigh.Length];
            hardwareBase.SaturationHigh.CopyTo(SaturationHigh, 0);

            SaturationLow = new double[hardwareBase.SaturationLow.Length];
            hardwareBase.SaturationLow.CopyTo(SaturationLow, 0);

            Gain = new double[hardwareBase.Gain.Length];
            hardwareBase.Gain.CopyTo(Gain, 0);

            AnalogChannelsCount = hardwareBase.AnalogChannelCount;
            // overrange marker
            AnalogOverRange = new bool[AnalogBuffer.Count];
            FftReady = false;
            // disable FFT calculation for Logger software at this time
            FftDisable = (bool)CaptureOptions.GetOption("IsLogger") && (bool)CaptureOptions.GetOption("LogFFTDisable");
            // Stratum requires big FFT buffer size - apply
            if (AnalogBuffer.Count > 0)
            {
                // When the configured FFT length is larger than the capture it falls back to 512,
                // halved until it fits a shorter capture. Masking with ~1 then clears the low bit,
                // so a value of 1023 becomes 1022.
                this.FftBufferSize = CaptureOptions.IntItemOption("FftBufferSize", hardwareBase, OptionListKey.olkFftBufLengths);
                // new hardware can have maximum FFT length less than BufferSize
                if (FftBufferSize > BufferSize)
                    FftBufferSize = 512;
                while (FftBufferSize > BufferSize && FftBufferSize > 1)
                    FftBufferSize >>= 1;
                // buffer size should be even for correct FFT-algorithm
                FftBufferSize = FftBufferSize & ~1;
            }
            else
            {
                // With no analog channels no FFT runs, so this size only fixes the length of the
                // empty per-channel lists.
                FftBufferSize = 512;

            }
            // analog FFT processing overhead
            FftBuffers = new List<double[]>();
            FftWindowBuffers = new List<double[]>();
            FFTWindowKind = new List<FftWindowType>();
            FftWindowReady = new List<bool>();
            AnalogSignalFrequency = new double[AnalogChannelsCount];
            // analog data buffers

            for (int i = 0; i < AnalogChannelsCount; i++)
            {
                AnalogSignalFrequency[i] = 0;
                // prepare FFT data structures
                FftBuffers.Add(new double[FftBufferSize]);
                FftWindowBuffers.Add(new double[FftBufferSize]);
                // The window kind is read per channel, and the window table is built right away
                // unless FFT is disabled.
                FFTWindowKind.Add((FftWindowType)CaptureOptions.IntItemOption("AnalogFftWindow", i, UsedHardware, OptionListKey.olkChannelWindow));
                FftWindowReady.Add(false);
                FftPrepareWindow(i, FFTWindowKind[i]);
            }
            // ADC sampling rate at the moment of measurement (including xN interpolation)

            Tuple<Int32, Int32> samplingClock = (Tuple<Int32, Int32>)CaptureOptions.GetItemOption("SamplingClock", UsedHardware, OptionListKey.olkSamplingRates);
            // Only Item1 of the clock tuple is used as the rate, and every conversion from FFT bin
            // to Hz depends on it.
            SamplingRate = samplingClock.Item1;
            this.DigitalChannelsCount = hardwareBase.DigitalChannelCount;
            this.PGChannelsCount = hardwareBase.PGchannelCount;
        }
        private bool IsDemoMode
        {
            get;
            set;
        }
	
        public bool FftReady
        {
            get;
            private set;
        }

        /// <summary>
        /// Fills the buffers with synthetic sine and counter data. Each analog slot must already
        /// hold an array of at least BufferSize samples, or this throws.
        /// </summary>
        private void PrepareDemoData()
        {
            for (int i = 0; i < AnalogChannelsCount; i++)
            {
                double w = Helpers.GetRandomInt(10, 50);
                double A = Helpers.GetRandomInt(3000, 8000);
                double[] AData = this.AnalogBuffer[i];
                for (int j = 0; j < BufferSize; j++)
                {
                    AData[j] = Math.Sin(j / w) * A;
                }
            }
            if (DigitalChannelsCount + PGChannelsCount > 0)
            {
                bool tbox = false;
                bool random = false;
                int PGSequenceLength = CaptureOptions.IntOption("PGSequenceLength");
                Int32[] PGSequence = (Int32[])CaptureOptions.GetOption("PGPattern");
                // calculate PG output mask
                int sequenceCursor = 0;
                int PGMask = 0;
                if (PGChannelsCount > 0)
                {
                    // Sets every bit above the low PGChannelsCount bits. For example, 4 channels
                    // give ~0xF, which is 0xFFFFFFF0.
                    PGMask = ~((1 << PGChannelsCount) - 1);
                }

                // A shift by 32 wraps to a shift by 0 in C#, so the formula above gives 0 here and
                // this case is set by hand.
                if (PGChannelsCount == 32)
                    PGMask = -1;
                // loop by buffers (one for 32 digital channels, second for 16-channel node)
                for (int i = 0; i < DigitalBuffer.Count; i++)
                {
                    // local buffer pointer
                    int[] TBuffer = DigitalBuffer[i];
                    for (int j = 0; j < BufferSize; j++)
                    {
                        int sampleValue = j;
                        if (random)
                        {
                            sampleValue = Helpers.GetRandomInt(0, int.MaxValue);
                            sampleValue += Helpers.GetRandomInt(0, int.MaxValue);
                        }
                        // set masked bits in sample there 0 by default
                        if (tbox && PGChannelsCount > 0)
                        {
                            sampleValue &= ~PGMask;
                            // apply PG value
                            if (PGSequenceLength > 0)
                            {
                                // The cursor wraps at PGSequenceLength, so the pattern array must
                                // hold at least that many entries.
                                int PGValue = PGSequence[sequenceCursor++] & PGMask;
                                sampleValue |= PGValue;
                                if (sequenceCursor >= PGSequenceLength)
                                {
                                    sequenceCursor = 0;
                                }
                            }
                        }
                        TBuffer[j] = sampleValue;
                    }
                }
            }
        }

        /// <summary>
        /// Context data for last executed DAQ call. Is valid during OnDataTransferFinish(and childrens).
        /// </summary>
        public IHardware UsedHardware { get; set; }

        /// <summary>
        /// ADC sampling rate
        /// </summary>
        public double SamplingRate { get; set; }

        public object Cargo { get; set; }

        // get overrange flag
        public bool IsOverRanged(int chn)
        {
            // check boundaries
            if (chn < 0 || chn >= (AnalogChannelsCount))
                return false;
            return AnalogOverRange[chn];
        }

        /// <summary>
        /// Analog data normalization routine
        /// </summary>
        /// <param name="channel">Analog channel number</param>
        /// <param name="rms">RMS value of analog signal</param>
        /// <param name="avg">Average value of analog signal</param>
        /// <param name="pkpk">Peak-to-Peak value of analog signal</param>
        public void CalculateAnalogValues(int channel, out double rms, out double avg, out double pkPk, out double max, out double min)
        {
            rms = avg = pkPk = max = min = 0;

            // out of range
            if (channel < 0 || channel >= AnalogChannelsCount)
                return;
            double sumOfSquares = 0.0;
            double sum = 0.0;
            double minimum = Double.MaxValue;
            double maximum = Double.MinValue;
            double[] AData = AnalogBuffer[channel];

            foreach (double mpv in AData)
            {
                double v = mpv;
                sumOfSquares = sumOfSquares + Math.Pow(v, 2);
                sum += v;
                minimum = Math.Min(minimum, v);
                maximum = Math.Max(maximum, v);
            }
            rms = Math.Sqrt(sumOfSquares / BufferSize);
            avg = sum / BufferSize;
            pkPk = maximum - minimum;
            max = maximum;
            min = minimum;
        }
        /// <summary>
        /// return analog signal frequency from FFT data
        /// </summary>
        public double CalculateAnalogSignalFrequency(int channel)
        {
            double val = 0;
            int pos = 0;
            for (int i = 1; i < FftBufferSize; i++)
            {
                if (FftBuffers[channel][i] > val)
                {
                    val = FftBuffers[channel][i];
                    pos = i;
                }
            }
            return Measure.FftXunitLinear(pos, SamplingRate, FftBufferSize);
        }
        // return analog data location in the buffer
        public double[] GetAnalogDataBuffer(int chnr)
        {
            if (AnalogChannelsCount > chnr)
                return AnalogBuffer[chnr];
            return null;
        }
        // return analog data location in the buffer
        public double[] GetFftDataBuffer(int chnr)
        {
            if (AnalogChannelsCount > chnr)
                return FftBuffers[chnr];
            else
                return null;
        }
        // return digital data location in the buffer
        public int[] GetDigitalDataBuffer(int bufnr)
        {
            if (DigitalBuffer.Count > bufnr)
                return DigitalBuffer[bufnr];
            else
                return null;
        }

        /// <summary>
        /// Calculate time time for sample interval
        /// </summary>
        /// <param name="samples">Number of samples</param>
        /// <param name="freq">Sampling frequency (Hz)</param>
        /// <returns>Time in seconds</returns>
        public static double GetTimeForSampleCount(int samples, double freq)
        {
            // A non-positive rate gives infinity, so GetFreqForSampleCount then turns it into 0 Hz
            // rather than dividing by zero.
            if (freq <= 0)
                return double.PositiveInfinity;
            if (samples <= 0)
                return 0;
            return samples / freq;
        }

        /// <summary>
        /// Calculate frequency for sample interval
        /// </summary>
        /// <param name="samples">Sample interval in samples</param>
        /// <param name="freq">Sampling rate, Hz</param>
        /// <returns>Frequency, Hz</returns>
        public static double GetFreqForSampleCount(int samples, double freq)
        {
            double time = GetTimeForSampleCount(samples, freq);
            // Zero samples give a time of 0, which is reported here as infinite frequency.
            if (time <= 0)
                return double.PositiveInfinity;
            return 1 / time;
        }

        /// <summary>
        /// Get voltage on the cursor (analog/FFT)
        /// </summary>
        /// <param name="chn">Analog channel to handle</param>
        /// <param name="sample">Analog or FFT sample number</param>
        /// <param name="isFft">false for analog, true for FFT</param>
        /// <returns>value under the cursor (analog sample)</returns>
        public double GetVoltage(int chn, int sample, bool isFft = false)
        {
            // out of range
            if (chn < 0 || chn >= AnalogChannelsCount)
                return 0;
            if (isFft)
            {
                // check range
                if (sample >= FftBufferSize)
                    sample = FftBufferSize - 1;
                if (sample < 0)
                    sample = 0;  // can't be < 0 now
                return FftBuffers[chn][sample];
            }
            else
            {
                // check range
                if (sample >= BufferSize)
                    sample = BufferSize - 1;
                if (sample < 0)
                    sample = 0; // can't be < 0 now
                return AnalogBuffer[chn][sample];
            }
        }
        /// <summary>
        /// Get channel high saturation limit in actual physical units (problems vs AD661)
        /// </summary>
        /// <param name="chn">Channel number</param>
        /// <returns>High saturation limit</returns>
        public double GetSaturationHigh(int chn)
        {
            // out of range
            if (chn < 0 || chn >= AnalogChannelsCount)
                return 0;

            return this.SaturationHigh[chn];
        }
        /// <summary>
        /// Get low saturation limit in actual physical units (problems vs AD661)
        /// </summary>
        /// <param name="chn">Channel number</param>
        /// <returns>Low saturation limit</returns>
        public double GetSaturationLow(int chn)
        {
            // out of range
            if (chn < 0 || chn >= AnalogChannelsCount)
                return 0;

            return this.SaturationLow[chn];
        }

        public double FftRmsBandwitdh(int chn, int FftCursor0, int FftCursor1)
        {
            double RMS = 0;
            // out of range
            if (chn < 0 || chn >= AnalogChannelsCount)
                return RMS;
            if (FftCursor0 >= FftBufferSize)
                FftCursor0 = FftBufferSize - 1;
            if (FftCursor1 >= FftBufferSize)
                FftCursor1 = FftBufferSize - 1;
            if (FftCursor0 < 0)
                FftCursor0 = 0;
            if (FftCursor1 < 0)
                FftCursor1 = 0;
            double[] AData = FftBuffers[chn];

            // The two cursors can come in either order; a is the lower one and b the higher.
            int a = (FftCursor0 <= FftCursor1) ? FftCursor0 : FftCursor1;
            int b = (FftCursor0 >= FftCursor1) ? FftCursor0 : FftCursor1;
            // The DC bin counts at full weight, and the loop below takes only the other bins.
            if (a == 0)
                RMS = Math.Pow(AData[a], 2);
            if (b == 0)
                return Math.Sqrt(RMS);
            for (int i = Math.Max(a, 1); i <= b; i++)
            {
                // Non-DC bins hold twice the amplitude, so halving the square gives the sine RMS.
                // A bin of 2 adds 2.
                RMS += Math.Pow(AData[i], 2) / 2;  //(norms by 2 for not DC FFT values)
            }
            return Math.Sqrt(RMS);
        }

        /// <summary>
        /// The window tables are filled only when FFT is enabled, which is why DoFFT checks
        /// FftWindowReady again. The kind is read from FFTWindowKind, so the WindowKind parameter
        /// has no effect.
        /// </summary>
        void FftPrepareWindow(int chn, FftWindowType WindowKind)
        {
            // out of range
            if (chn < 0 || chn >= AnalogChannelsCount)
                return;
            // don't call FFT
            if (FftDisable)
                return;
            // prepare window coefficients
            double[] AWindowData = FftWindowBuffers[chn];
            FftWindowType WindowType = FFTWindowKind[chn];
            // preparing the FFT window data
            const double two_pi = 2 * Math.PI;
            // The period is set to Length-1, so the first and last samples land on the window
            // edges. With 512 points delta is 2π/511.
            double delta = two_pi / (AWindowData.Length - 1);

            for (int i = 0; i < AWindowData.Length; i++)
            {
                switch (WindowType)
                {
                    case FftWindowType.fwtRectangle:
                        AWindowData[i] = 1;
                        break;
                    case FftWindowType.fwtBlackman:
                        {
                            AWindowData[i] = 0.42 - 0.5 * Math.Cos(i * delta) + 0.08 * Math.Cos(2 * i * delta);
                            break;
                        }
                    case FftWindowType.fwtFlatTop:
                        {
                            AWindowData[i] = 0.28106390 - 0.52089720 * Math.Cos(i * delta) + 0.19803990 * Math.Cos(2 * i * delta);
                            break;
                        }
                    case FftWindowType.fwtGaussian:
                        {
                            int a = 3;
                            if (i <= (AWindowData.Length - 1) / 2)
                                AWindowData[i] = Math.Exp((-0.5) * a * a * (((AWindowData.Length / 2 - 1) - i) * ((AWindowData.Length / 2 - 1) - i)) / (AWindowData.Length * AWindowData.Length));
                            else
                                AWindowData[i] = Math.Exp((-0.5) * a * a * ((i - AWindowData.Length / 2) * (i - AWindowData.Length / 2)) / (AWindowData.Length * AWindowData.Length));
                            break;
                        }
                    case FftWindowType.fwtHamming:
                        {
                            AWindowData[i] = 0.54 - 0.46 * Math.Cos(i * delta);
                            break;
                        }
                    case FftWindowType.fwtHanning:
                        {
                            AWindowData[i] = 0.5 - 0.5 * Math.Cos(i * delta);
                            break;
                        }
                    case FftWindowType.fwtHarris:
                        {
                            AWindowData[i] = 0.36 - 0.49 * Math.Cos(1 * i * delta) + 0.14 * Math.Cos(2 * i * delta) - 0.01 * Math.Cos(3 * i * delta);
                            break;
                        }
                    case FftWindowType.fwtTriangle:
                        {
                            if (i <= (AWindowData.Length - 1) / 2)
                                AWindowData[i] = 2.0 * i / (double)(AWindowData.Length - 1);
                            else
                                AWindowData[i] = 2.0 - 2.0 * i / ((double)(AWindowData.Length - 1));
                            break;
                        }
                }
            }
            FftWindowReady[chn] = true;
        }


        // FFT algoritm body
        static void FFTAlgoritm(int m, double[] x, double[] y)
        {
            long n, i, l;
            UInt32 j;
            long k, n1, n2;
            double c, c1, e, a, a1, t1, t2;

            // Calculate the number of points
            n = 1;
            for (i = 0; i < m; i++)
                n = n * 2;

            // Do the bit reversal
            j = 0;
            for (i = 0; i < n - 1; i++)
            {
                if (i < j)
                {
                    t1 = x[i];
                    t2 = y[i];
                    x[i] = x[j];
                    y[i] = y[j];
                    x[j] = t1;
                    y[j] = t2;
                }
                k = n >> 1;
                while (k <= j)
                {
                    j -= (uint)k;
                    k >>= 1;
                }
                j += (uint)k;
            }

            // Compute the FFT 
            c = -1.0;
            c1 = 0.0;
            n2 = 1;
            for (l = 0; l < m; l++)
            {
                n1 = n2;
                n2 <<= 1;
                a = 1.0;
                a1 = 0.0;
                for (j = 0; j < n1; j++)
                {
                    for (i = j; i < n; i += n2)
                    {
                        k = i + n1;
                        t1 = a * x[k] - a1 * y[k];
                        t2 = a * y[k] + a1 * x[k];
                        x[k] = x[i] - t1;
                        y[k] = y[i] - t2;
                        x[i] = x[i] + t1;
                        y[i] = y[i] + t2;
                    }
                    t1 = a * c - a1 * c1;
                    a1 = a * c1 + a1 * c;
                    a = t1;
                }
                // Half-angle step: it moves the twiddle factor from the angle π/n1 to π/(2·n1) for
                // the next stage.
                c1 = -Math.Sqrt((1.0 - c) / 2.0);
                c = Math.Sqrt((1.0 + c) / 2.0);
            }

            // Scaling for forward transform
            for (i = 0; i < n; i++)
            {
                x[i] = x[i] / n;
                y[i] = y[i] / n;
            }
        }
        /// <summary>
        /// Calculate analog channel FFT and publish results to FFTBuffers.
        /// </summary>
        /// <param name="chn">Channel number</param>
        void FftCalculation(int chn)
        {
            // out of range
            if (chn < 0 || chn >= AnalogChannelsCount)
                return;
            // don't call FFT
            if (FftDisable)
                return;

            double[] analogBuffer = AnalogBuffer[chn];
            double[] x = new double[FftBufferSize];
            double[] y = new double[FftBufferSize];

            FftWindowType WindowType = FFTWindowKind[chn];
            {
                int m;

                double[] AWindowData = FftWindowBuffers[chn];
                double[] AData = FftBuffers[chn];

                for (int i = 0; i < FftBufferSize; i++)
                {
                    // The analog buffer has to hold at least FftBufferSize samples.
                    x[i] = analogBuffer[i] * AWindowData[i];
                    y[i] = 0;

                }
                // Floor of log2. A length that is even but not a power of two, such as 1000,
                // transforms only the first 512 points.
                m = (int)Math.Floor(Math.Log(FftBufferSize, 2));
                // calculate FFT
                FFTAlgoritm(m, x, y);

                // rerturn buffers to caller
                // convert re/im bezro FFT data to power spectrum vetcor
                AData[0] = Math.Sqrt(Math.Pow(x[0], 2) + Math.Pow(y[0], 2));
                // Only the first half of the bins is filled, because the spectrum of real data is
                // mirrored. Bins are doubled to give amplitude, while DC stays at single weight.
                for (int i = 1; i < FftBufferSize / 2; i++)
                {
                    AData[i] = 2 * Math.Sqrt(Math.Pow(x[i], 2) + Math.Pow(y[i], 2));
                }
            }
        }
        /// <summary>
        /// (private) Calculate analog channel fundamental signal frequency from FFT-calculation.
        /// </summary>
        /// <param name="chn">Analog channel number</param>
        /// <returns></returns>
        double CalcAnalogSignalFrequency(int chn)
        {
            double val = 0;
            int pos = 0;
            // search for maximum in data
            for (int i = 1; i < FftBuffers[chn].Length; i++)
            {
                if (FftBuffers[chn][i] > val)
                {
                    val = FftBuffers[chn][i];
                    pos = i;
                }
            }

            // The same bin-to-Hz conversion as FftXunitLinear. For example, bin 10 at 10000 Hz
            // with 1000 points gives 100 Hz.
            return pos * SamplingRate / FftBuffers[chn].Length;
        }

        /// <summary>
        /// Return fundamental analog signal frequency
        /// </summary>
        /// <param name="chn">Analog channel number</param>
        /// <returns>Frequency in Hz</returns>
        public double getAnalogSignalFrequency(int chn)
        {
            // Returns 0 until DoFFT has completed at least once.
            if (!FftReady)
                return 0;
            // out of range
            if (chn < 0 || chn >= AnalogChannelsCount)
                return 0;
            return AnalogSignalFrequency[chn];
        }
        /// <summary>
        /// Calculate independent X FFT value in physical units (Hz)
        /// </summary>
        /// <param name="FfftPointNumber">Fuader cursor point number, starting from 0 </param>
        /// <param name="SamplingRate">Sampling rate, Hz</param>
        /// <param name="Lenght">Lenght of FFT buffer</param>
        /// <returns>Value in Hz</returns>
        public static double FftXunitLinear(int FftPointNumber, double SamplingRate, int Lenght)
        {
            return FftPointNumber * SamplingRate/Lenght;
        }

        /// <summary>
        /// Calculate independent X FFT value in logarifm units
        /// </summary>
        /// <param name="FfftPointNumber">Fuader cursor point number, starting from 0 </param>
        /// <param name="SamplingRate">Sampling rate, Hz</param>
        /// <param name="Lenght">Lenght of FFT buffer</param>
        /// <returns>Value in freq (Hz)</returns>
        public double FftXunitLogaritm(int FfftPointNumber, double SamplingRate, int Lenght)
        {
            // Bin 0 gives log10(0), which is negative infinity.
            return Math.Log10(FftXunitLinear(FfftPointNumber, SamplingRate, Lenght));
        }


        /// <summary>
        /// Launch FFT calculation for all analog channels and calculate analog signal frequency.
        /// This method must always be called before the hide methods
        /// to provide valid FFT data everywhere in the caller's code.
        /// </summary>
        public void DoFFT()
        {
            // don't call FFT - data show - exit
            if (FftDisable)
                return;
            // total for all channels
            // apply window to new signal
            // prepare window coefficients
            for (int i = 0; i < AnalogChannelsCount; i++)
            {
                if (!FftWindowReady[i])
                    FftPrepareWindow(i, FFTWindowKind[i]);
                // calculate FFT and publish result to internal buffers
                FftCalculation(i);
                // find maximum
                this.AnalogSignalFrequency[i] = this.CalcAnalogSignalFrequency(i);
            }
            FftReady = true;
        }

        public bool FftDisable
        {
            get;
            private set;
        }

        public int FftBufferSize
        {
            get;
            private set;
        }

    }// end of mesurement class
}
