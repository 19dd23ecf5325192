/*
 * Holds balancing parameters for one measurement as public mutable fields with defaults: two zero
 * complex balance vectors, head test shift 45, split count 1, one average, balance class index 7
 * and mass center on.
 */
using Infrastructure.Calculations;
using Infrastructure.Calculations.Enums;

namespace Infrastructure.MeasureExtraData
{
    public class BalanceExtraData
    {
        public int MeasurementNumber;

        #region user input

        /// <summary>
        /// Each entry is a separate Complex instance, starting at zero.
        /// </summary>
        public Complex[] BalanceVector = new[] { new Complex(0, 0), new Complex(0, 0) };

        public int HeadTestShift = 45;
        //main vector part count
        public int VectorSplitCount = 1;

        /// <summary>
        /// Sensors used for the calculation, one slot per possible plane, all zero until set.
        /// </summary>
        public int[] PlaneSensor = new int[BalancePlane.MaxCount];//использованые сенсоры для расчета

        public int PlanesCount;
        public int SyncCount;
        public int SyncAddress;
        public int Averages = 1;

        #region стратум

        public int HeadPointCount;
        public PlaceType MassPlace;
        public double MassTest;
        public RotorType Type;
        public double Mass;
        public RotorClass BalancingClass;
        public int BalalnceClassIndex = 7;
        public bool MassCenter = true;
        public double dA;
        public double dB;
        public double a;
        public double b;
        public double l;
        public double s;
        public double RotorSpeed;
        public RotorDisbalance RotorDisbalance;

        #endregion

        #endregion
    }
}
