using Infrastructure;
using Infrastructure.Calculations;
using Xunit;

namespace DAQ.Tests
{
    [Collection("2 CursorGroup")]
    public class CursorGroupTests
    {
        /// <summary>
        /// A VibroDAQ measure at 10 kHz with 256 FFT bins; at sample k channel A
        /// reads 10·k mV and channel B −k mV (the hardware gives millivolts).
        /// </summary>
        private static Measure Capture(int samples)
        {
            Measure m = TestDevice.VibroMeasure(samples);
            for (int ch = 0; ch < 2; ch++)
            {
                m.AnalogBuffer[ch] = new double[samples];
                for (int k = 0; k < samples; k++)
                    m.AnalogBuffer[ch][k] = ch == 0 ? 10 * k : -k;
            }
            return m;
        }

        /// <summary>
        /// Cursors X at sample 100 and Y at 350 of a 10 kHz capture: the readouts the position
        /// and difference panels show.
        /// </summary>
        [Fact]
        public void PositionAndDifferenceReadouts()
        {
            var cg = new CursorGroup(1);
            cg.InitFromMeasure(Capture(1000));
            cg.SetCursorPositionSamples(CursorType.X, 100);
            cg.SetCursorPositionSamples(CursorType.Y, 350);

            Assert.Equal("35ms", cg.GetCursorPosition(CursorType.Y, CursorUnitType.Time));
            Assert.Equal("350", cg.GetCursorPosition(CursorType.Y, CursorUnitType.SamplesCount));
            Assert.Equal("3.5V", cg.GetCursorPosition(CursorType.Y, CursorUnitType.VoltageChannelA));
            Assert.Equal("-100mV", cg.GetCursorPosition(CursorType.X, CursorUnitType.VoltageChannelB));

            Assert.Equal("25ms", cg.GetCursorDifference(CursorType.X, CursorType.Y, CursorUnitType.Time));
            Assert.Equal("40Hz", cg.GetCursorDifference(CursorType.X, CursorType.Y, CursorUnitType.Frequency));
            Assert.Equal("250", cg.GetCursorDifference(CursorType.X, CursorType.Y, CursorUnitType.SamplesCount));
            Assert.Equal("2.5V", cg.GetCursorDifference(CursorType.X, CursorType.Y, CursorUnitType.VoltageChannelA));
            Assert.Equal(250, cg.GetCursorDifferenceSamples(CursorType.X, CursorType.Y));
            // Reversed, the distance (zoom to cursors needs it) stays positive; the value change
            // goes from the first cursor to the second.
            Assert.Equal(250, cg.GetCursorDifferenceSamples(CursorType.Y, CursorType.X));
            Assert.Equal("-2.5V", cg.GetCursorDifference(CursorType.Y, CursorType.X, CursorUnitType.VoltageChannelA));
        }

        /// <summary>
        /// A shorter capture pulls the cursors inside it; a cursor never placed has no position,
        /// no distance and shows the empty text.
        /// </summary>
        [Fact]
        public void NewMeasureKeepsCursorsInside()
        {
            var cg = new CursorGroup(1);
            cg.InitFromMeasure(Capture(1000));
            cg.SetCursorPositionSamples(CursorType.X, 900);
            cg.SetCursorPositionSamples(CursorType.Z, -5);
            Assert.Equal(0, cg.GetCursorPositionSamples(CursorType.Z));

            cg.InitFromMeasure(Capture(400));
            Assert.Equal(399, cg.GetCursorPositionSamples(CursorType.X));

            Assert.Equal(-1, cg.GetCursorPositionSamples(CursorType.T));
            Assert.Equal(0, cg.GetCursorDifferenceSamples(CursorType.X, CursorType.T));
            Assert.Equal("- s", cg.GetCursorPosition(CursorType.T, CursorUnitType.Time));
            Assert.Equal("- V", cg.GetCursorDifference(CursorType.X, CursorType.T, CursorUnitType.VoltageChannelA));
        }

        /// <summary>
        /// In an FFT group the cursors stand on the 256 bins of the 10 kHz capture: bin 16 is
        /// 16 · 10000 / 256 = 625 Hz, and no cursor goes past the last bin.
        /// </summary>
        [Fact]
        public void FftGroupCountsBins()
        {
            var cg = new CursorGroup(2, true);
            cg.InitFromMeasure(Capture(1000));
            cg.SetCursorPositionSamples(CursorType.X, 16);
            cg.SetCursorPositionSamples(CursorType.Y, 1000);

            Assert.Equal("625Hz", cg.GetCursorPosition(CursorType.X, CursorUnitType.Frequency));
            Assert.Equal(255, cg.GetCursorPositionSamples(CursorType.Y));
            Assert.Equal("9.34kHz", cg.GetCursorDifference(CursorType.X, CursorType.Y, CursorUnitType.Frequency));
        }
    }
}
