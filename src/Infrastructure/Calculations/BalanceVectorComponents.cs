using Infrastructure.Interfaces;
using Infrastructure.MeasureExtraData;

namespace Infrastructure.Calculations
{
    /// <summary>
    /// Split vector to a few component
    /// </summary>
    public class BalanceVectorComponents
    {
        public static byte MaxComponentsCount = 2;

        private readonly IHardware hardware;

        public bool IsVectorComponentsSplit
        {
            // Reads the first history entry; the cast result is null when ExtraData is not
            // BalanceExtraData.
            get { return (hardware.History[0].ExtraData as BalanceExtraData).VectorSplitCount > 1;}
        }

        private int SplitCount;

        public BalanceVectorComponents(IHardware hardware)
        {
            this.hardware = hardware;
        }

        /// <summary>
        /// Splits result.Vector into two components on neighbouring multiples of 360 /
        /// VectorSplitCount degrees that add up to it; with a count of 0 or 1 result is left
        /// unchanged. A count of 2 puts the two directions opposite, so no split exists.
        /// </summary>
        public void Get(ref BalanceCalculation.Result result)
        {
            int[] splitAngle = new int[2];

            int angleStep = 60; // angleD - default value

            SplitCount = (hardware.History[0].ExtraData as BalanceExtraData).VectorSplitCount;

            if (SplitCount <= 1)
            {
                return;
            }

            // Integer division: a count of 3 gives 120-degree steps, a count of 7 gives 51.
            angleStep = 360 / SplitCount;

            // Rounds down to a step boundary: angle 130 with step 120 gives 120, then 240 for the
            // second component.
            splitAngle[0] = (result.Angle / angleStep) * angleStep;

            splitAngle[1] = splitAngle[0] + angleStep;

            // Share of the first component by the sine rule, sin(second - angle) / sin(step): 130
            // between 120 and 240 gives sin 110° / sin 120°, about 1.085.
            double angleRatio = System.Math.Sin((splitAngle[1] - result.Angle) * System.Math.PI / 180) / System.Math.Sin(angleStep * System.Math.PI / 180);

            result.VectorComponent[0] = result.VectorComponent[0].ToComplex(angleRatio * result.Ratio, splitAngle[0]);

            Complex component1Invert = new Complex(0, 0);

            component1Invert = component1Invert.ToComplex(1, splitAngle[1]);

            // Dividing by a unit vector at splitAngle[1] rotates the remainder onto that axis, and
            // its magnitude becomes the second component's length.
            result.VectorComponent[1] = result.VectorComponent[1].ToComplex(((result.Vector - result.VectorComponent[0]) / component1Invert).Abs(), splitAngle[1]);

            result.VectorComponentAngle[0] = splitAngle[0];

            result.VectorComponentRatio[0] = result.VectorComponent[0].Abs();

            result.VectorComponentAngle[1] = splitAngle[1];

            result.VectorComponentRatio[1] = result.VectorComponent[1].Abs();
        }
    }
}
