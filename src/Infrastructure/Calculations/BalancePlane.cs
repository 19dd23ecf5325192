/*
 * Holds the results for one balancing plane, named by a letter from A to D, together with the
 * balance masses placed on it. The constructor sets every result to zero and creates one mass per
 * position, each with its angle taken from BalanceHeadCalculation.PointsAngles. Results come in
 * through the two SetupOwnMeasurement overloads: one takes vibration, ratio, disbalance, angle,
 * temperature and mass angles from a BalanceCalculation.Measurement, and the other fills the
 * waveform statistics from a Measure. GetCurrentVibration then picks one vibration value according
 * to VibrationUnitIndex.
 */
using System;
using Infrastructure.ExternalHelpers;
using Infrastructure.Calculations.Enums;
using System.Collections.ObjectModel;

namespace Infrastructure.Calculations
{
    public class BalancePlane
    {
        /// <summary>
        /// A plane's number is its position in this string, so MaxCount is 4 and the PlaneA to
        /// PlaneD constants match those positions.
        /// </summary>
        public const string PlaneNames = "ABCD";
        public const byte PlaneA = (byte)0;
        public const byte PlaneB = (byte)1;
        public const byte PlaneC = (byte)2;
        public const byte PlaneD = (byte)3;
        private SensorTypeType sensorType;
        private Sensor usedSensor;
        private double voltage;
        private double sensorValue;
        private double acceleration;
        private double velocity;
        private double displacement;
        
        public Measure Measure { get; private set; }

        public static int MaxCount
        {
            get { return PlaneNames.Length; }
        }

        public static string GetPlaneName(int planeNr)
        {
            // Numbers of 4 or more give an empty name, while a negative number reaches Substring
            // and throws ArgumentOutOfRangeException; for example, 2 gives "C".
            if (planeNr >= MaxCount)
                return "";
            return PlaneNames.Substring (planeNr, 1);
        }

        public static int GetPlaneNr(char planeName)
        {
            // The search is case-sensitive: 'B' gives 1, while 'b' or any other character gives
            // -1.
            return PlaneNames.IndexOf (planeName);
        }

        public static int GetPlaneNr(string planeName)
        {
            // Only the first character counts, so "Bx" gives 1; null or empty gives -1.
            if (!string.IsNullOrEmpty (planeName))
                return GetPlaneNr (planeName [0]);
            return -1;
        }

        public BalancePlane(Sensor s, int massCount, BalanceMeasurement parent)
        {
            UsedSensor = s;
            Voltage = 0;
            Angle = 0;
            Disbalance = 0;
            Coeficient = 0;
            Temperature = 0;
            Avg = 0;
            Rms = 0;
            Min = 0;
            Max = 0;
            PkPk = 0;
            BalanceMasses = new ObservableCollection<BalanceMass>();
            // PointsAngles is indexed by mass count and position, so massCount must be a valid row
            // of that table; a count of 0 leaves the collection empty.
            for (int i = 0; i < massCount; i++)
            {
                BalanceMasses.Add(new BalanceMass(i) { Angle = BalanceHeadCalculation.PointsAngles[massCount, i] });
            }
        }

        public BalanceMeasurement Parent { get; set; }

        public bool TemperatureMeasured
        {
            // Only the sttAT and sttT sensor types report temperature; with no sensor the type
            // falls back to sttA, so this is false.
            get { return (sensorType == SensorTypeType.sttAT) || (sensorType == SensorTypeType.sttT); }
        }

        public Sensor UsedSensor
        {
            get { return usedSensor; }
            set
            {
                usedSensor = value;
                if (UsedSensor != null)
                {
                    sensorType = UsedSensor.SensorType;
                }
                else
                {
                    sensorType = SensorTypeType.sttA;
                }
            }
        }

        public double Voltage
        {
            get { return voltage; }
            private set { voltage = value; }
        }

        public double SensorValue
        {
            get { return sensorValue; }
            private set { sensorValue = value; }
        }

        public double Vsensitivity { get; private set; }

        public double Angle { get; private set; }

        public double Disbalance { get; private set; }

        public double Coeficient { get; private set; }

        public double Temperature { get; private set; }

        public double Avg { get; private set; }

        public double Rms { get; private set; }

        public double Min { get; private set; }

        public double Max { get; private set; }

        public double PkPk { get; private set; }

        public double Acceleration
        {
            get { return acceleration; }
            set { acceleration = value; }
        }

        public double Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }

        public double Displacement
        {
            get { return displacement; }
            set { displacement = value; }
        }

        public ObservableCollection<BalanceMass> BalanceMasses { get; private set; }

        

        public int VibrationUnitIndex { get; set; }

        public double GetCurrentVibration()
        {
            // 1 gives velocity, 2 displacement and 3 voltage; 0 and any other value, negatives
            // included, fall through to acceleration.
            switch (VibrationUnitIndex)
            {
                case 1:
                    return Velocity;
                case 2:
                    return Displacement;
                case 3:
                    return Voltage;
                default:
                    {
                        return Acceleration;
                    }
            }
        }


        public void SetupOwnMeasurement(BalanceCalculation.Measurement bcm)
        {
            // SensorValue and Voltage both take the voltage entry of the vibration array.
            SensorValue = bcm.Vibration[UnitsVibration.Voltage.Idx()];
            Voltage = bcm.Vibration[UnitsVibration.Voltage.Idx()];
            Acceleration = bcm.Vibration[UnitsVibration.Acceleration.Idx()];
            Velocity = bcm.Vibration[UnitsVibration.Velocity.Idx()];
            Displacement = bcm.Vibration[UnitsVibration.Displacement.Idx()];
            Coeficient = bcm.Ratio;
            Disbalance = bcm.Disbalance;
            Angle = bcm.Angle;
            Temperature = bcm.Temperature;
            // bcm.HeadPointAngles needs at least as many entries as there are masses, or the
            // indexer throws.
            for (int i = 0; i < BalanceMasses.Count; i++)
            {
                BalanceMasses[i].Angle = bcm.HeadPointAngles[i];
            }

        }

        public void SetupOwnMeasurement(int planeIdx, Measure msr)
        {
            // A null measure leaves the previous statistics and Measure unchanged.
            if (msr != null)
            {
                double rms, avg,pkpk,max,min;
                // planeIdx goes straight to CalculateAnalogValues, and its five results then
                // replace Avg, Rms, Min, Max and PkPk together.
                msr.CalculateAnalogValues(planeIdx,out rms, out avg, out pkpk, out max, out min);

                Avg = avg;
                Rms = rms;
                Min = min;
                Max = max;
                PkPk = pkpk;
                this.Measure = msr;

                
            }

            
        }
    }
}
