using System;
using Infrastructure.Interfaces;
using Infrastructure.MeasureExtraData;

namespace Infrastructure.Calculations
{
    /// <summary>
    /// Places the equal masses of a balancing head (HeadPointCount of them) so that together they
    /// give the correction. The masses always form an even fan: spread over the whole circle they
    /// cancel out, and the closer the fan the larger its resultant, up to the sum of the masses.
    /// The trial run turns the two outer masses inwards by HeadTestShift.
    /// </summary>
    public class BalanceHeadCalculation
    {
        public const int MaxPointsCount = 4;

        /// <summary>
        /// Rest angles of the masses, one row per mass count: an even fan about 0° that cancels out
        /// (row 2 is 270 and 90).
        /// </summary>
        public static readonly int[,] PointsAngles = new int[MaxPointsCount + 1, MaxPointsCount]
        {
            { 0, 0, 0, 0 },
            { 0, 0, 0, 0 },
            { 270, 90, 0, 0 },
            { 240, 0, 120, 0 },
            { 225, 315, 45, 135 }
        };

        private readonly IHardware hardware;

        public BalanceHeadCalculation(IHardware hardware)
        {
            this.hardware = hardware;
        }

        public bool IsBalanceHead
        {
            get { return (hardware.History[0].ExtraData as BalanceExtraData).HeadPointCount > 0; }
        }

        /// <summary>
        /// Angles of the head masses for the correction in measurement (Angle, and Ratio in units of
        /// the trial unbalance). A correction larger than all masses together clears
        /// BalanceAnglesValid and closes the fan fully at Angle. One mass simply goes to Angle.
        /// </summary>
        public int[] Get(byte plane, ref BalanceCalculation.Measurement measurement)
        {
            BalanceExtraData extraData = hardware.History[0].ExtraData as BalanceExtraData;
            int count = Math.Min(extraData.HeadPointCount, MaxPointsCount);
            int[] ret = new int[count];
            if (count == 1)
            {
                ret[0] = measurement.Angle;
                return ret;
            }

            double restSpacing = 360.0 / count;
            // The outer masses sit (count - 1) / 2 spacings from the centre, so turning them by the
            // shift narrows the spacing by 2 · shift / (count - 1).
            double trialSpacing = Math.Max(restSpacing - 2.0 * extraData.HeadTestShift / (count - 1), 0);
            double correction = measurement.Ratio * FanResultant(count, trialSpacing);

            double spacing = 0;
            if (correction > count)
            {
                measurement.BalanceAnglesValid = false;
            }
            else
            {
                // The resultant falls from count (spacing 0) to 0 (rest spacing), so the spacing
                // is found by halving the interval.
                double low = 0, high = restSpacing;
                for (int i = 0; i < 50; i++)
                {
                    spacing = (low + high) / 2;
                    if (FanResultant(count, spacing) > correction)
                        low = spacing;
                    else
                        high = spacing;
                }
            }

            for (int i = 0; i < count; i++)
            {
                double angle = measurement.Angle + (i - (count - 1) / 2.0) * spacing;
                ret[i] = ((int)Math.Round(angle) % 360 + 360) % 360;
            }
            return ret;
        }

        /// <summary>
        /// Resultant of count unit masses spaced evenly by spacing degrees: sin(n·δ/2) / sin(δ/2).
        /// </summary>
        private static double FanResultant(int count, double spacing)
        {
            double half = spacing * Math.PI / 360.0;
            if (half == 0)
                return count;
            return Math.Abs(Math.Sin(count * half) / Math.Sin(half));
        }
    }
}
