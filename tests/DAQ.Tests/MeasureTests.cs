using System;
using Infrastructure.Calculations;
using Xunit;

namespace DAQ.Tests
{
    [Collection("ServiceLocator")]
    public class MeasureTests
    {
        // 256 samples at 10 kHz; bin 16 is 16 · 10000 / 256 = 625 Hz.
        private const int Length = 256;
        private const int Bin = 16;

        /// <summary>
        /// x(k) = 3 + 2·cos(2π·16·k/256) on channel A through the rectangle window (the DC above
        /// the line), 0.5 + 2·cos(2π·16·k/256) on channel B through the Hanning window (item 6 of
        /// the window list), in a VibroDAQ measure.
        /// </summary>
        [Fact]
        public void AnalogValuesSpectrumAndBandRms()
        {
            Measure m = TestDevice.VibroMeasure(Length, o => o.SetOption("AnalogFftWindow", 1, 6));
            for (int ch = 0; ch < 2; ch++)
            {
                m.AnalogBuffer[ch] = new double[Length];
                for (int k = 0; k < Length; k++)
                    m.AnalogBuffer[ch][k] = (ch == 0 ? 3 : 0.5) + 2 * Math.Cos(2 * Math.PI * Bin * k / Length);
            }

            double rms, avg, pkPk, max, min;
            m.CalculateAnalogValues(0, out rms, out avg, out pkPk, out max, out min);
            // RMS² = DC² + A²/2 = 9 + 2.
            Assert.Equal(Math.Sqrt(11), rms, 9);
            Assert.Equal(3, avg, 9);
            Assert.Equal(4, pkPk, 9);
            Assert.Equal(5, max, 9);
            Assert.Equal(1, min, 9);

            m.DoFFT();
            double[] spectrum = m.GetFftDataBuffer(0);
            Assert.Equal(3, spectrum[0], 9);
            Assert.Equal(2, spectrum[Bin], 9);
            Assert.Equal(625, m.getAnalogSignalFrequency(0), 9);
            // The whole band gives the time-domain RMS; the band around the line gives A/√2.
            Assert.Equal(Math.Sqrt(11), m.FftRmsBandwitdh(0, 0, Length / 2 - 1), 9);
            Assert.Equal(Math.Sqrt(2), m.FftRmsBandwitdh(0, 20, 10), 9);

            // The Hanning window halves the line (its coherent gain) and keeps its frequency.
            Assert.Equal(625, m.getAnalogSignalFrequency(1), 9);
            Assert.Equal(1, m.GetFftDataBuffer(1)[Bin], 2);

            // A 512-point FFT chosen for this 256-sample capture falls back to a length that fits.
            Measure shorter = TestDevice.VibroMeasure(Length, o => o.SetOption("FftBufferSize", 1));
            shorter.AnalogBuffer[0] = m.AnalogBuffer[0];
            shorter.AnalogBuffer[1] = m.AnalogBuffer[1];
            shorter.DoFFT();
            Assert.Equal(2, shorter.GetFftDataBuffer(0)[Bin], 9);
        }
    }
}
