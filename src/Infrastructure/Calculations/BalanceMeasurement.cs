/*
 * Holds one balancing measurement for BalancePlane.MaxCount planes and shows it to a data-bound
 * view as preformatted strings. UpdateFromPlaneMeasurementData copies a
 * BalanceCalculation.Measurement, and optionally a Measure, into one plane, sets HasResults and
 * raises change notifications for every display property. Each display getter goes through
 * FormattedValueAB, which returns an empty string until HasResults is set or when the value does
 * not apply to the current MeasurementType. Unit changes raise only the properties they affect.
 */
using System.ComponentModel;
using Infrastructure.Calculations.Enums;
using Infrastructure.ExternalHelpers;

namespace Infrastructure.Calculations 
{
    public class BalanceMeasurement : INotifyPropertyChanged 
    {
        /// <summary>
        /// Number of balance masses per plane, fixed at construction; CopyMassSettings loops up to
        /// it.
        /// </summary>
        int massCount;

        public bool HasResults;

        string description;
        double speedRpm;
        double speedHz;
        int rotationUnitIndex;

        public BalancePlane[] BalancePlanes { get; private set; }
        public MeasurementTypeEnum MeasurementType { get; set; }

        public bool BalanceAnglesValid { get; protected set; }

        public bool IsMeasurement { get { return MeasurementType == MeasurementTypeEnum.Mesurement; } }
        public bool IsResult { get { return MeasurementType == MeasurementTypeEnum.Result; } }
        public bool IsTunning { get { return MeasurementType == MeasurementTypeEnum.Tunning; } }

        public string Name { get { return description; } }
        /// <summary>
        /// RotationUnitIndex 0 selects Hz and any other value selects rpm; the text is blank for
        /// Result measurements.
        /// </summary>
        public string Speed { get { return  FormattedValueAB(RotationUnitIndex != 0 ? speedRpm : speedHz, "{0:0.00}", !IsResult); } }

        /// <summary>
        /// Letters A to D index planes 0 to 3, so BalancePlanes must hold at least four planes and
        /// each plane at least four masses, or these getters throw IndexOutOfRangeException. Suffix
        /// 1 is vibration, 2 is angle, 3 is mass or percentage, and m1 to m4 are balance mass
        /// angles.
        /// </summary>
        public string PA1 { get { return GetPXvibration(0); } }
        public string PA2 { get { return GetPXangle(0); } }
        public string PA3 { get { return GetPXmass(0); } }
        public string PAm1 { get { return GetPXmN(0, 0); } }
        public string PAm2 { get { return GetPXmN(0, 1); } }
        public string PAm3 { get { return GetPXmN(0, 2); } }
        public string PAm4 { get { return GetPXmN(0, 3); } }

        public string PB1 { get { return GetPXvibration(1); } }
        public string PB2 { get { return GetPXangle(1); } }
        public string PB3 { get { return GetPXmass(1); } }
        public string PBm1 { get { return GetPXmN(1, 0); } }
        public string PBm2 { get { return GetPXmN(1, 1); } }
        public string PBm3 { get { return GetPXmN(1, 2); } }
        public string PBm4 { get { return GetPXmN(1, 3); } }

        public string PC1 { get { return GetPXvibration(2); } }
        public string PC2 { get { return GetPXangle(2); } }
        public string PC3 { get { return GetPXmass(2); } }
        public string PCm1 { get { return GetPXmN(2, 0); } }
        public string PCm2 { get { return GetPXmN(2, 1); } }
        public string PCm3 { get { return GetPXmN(2, 2); } }
        public string PCm4 { get { return GetPXmN(2, 3); } }

        public string PD1 { get { return GetPXvibration(3); } }
        public string PD2 { get { return GetPXangle(3); } }
        public string PD3 { get { return GetPXmass(3); } }
        public string PDm1 { get { return GetPXmN(3, 0); } }
        public string PDm2 { get { return GetPXmN(3, 1); } }
        public string PDm3 { get { return GetPXmN(3, 2); } }
        public string PDm4 { get { return GetPXmN(3, 3); } }

        public double MassTest { get; set; }
        public string MassUnit { get; set; }

        public int RotationUnitIndex 
        {
            get { return rotationUnitIndex; }
            set 
            {
                if (rotationUnitIndex != value)
                {
                    rotationUnitIndex = value;
                    // Speed text depends on the unit, so both names are raised.
                    RaisePropertyChanged("RotationUnitIndex", "Speed");
                }
            }
        }

        double SpeedHzToRPM(double speedHz) 
        {
            return speedHz * 60.0;
        }

        string GetPXvibration(int planeIdx) 
        {
            // Vibration is shown only for Measurement and Tuning types and is blank otherwise.
            return FormattedValueAB(BalancePlanes[planeIdx].GetCurrentVibration(), "{0:0.000000}", IsMeasurement || IsTunning);
        }

        string GetPXangle(int planeIdx) 
        {
            return FormattedValueAB(BalancePlanes[planeIdx].Angle, "{0,6:0.00}°", true);
        }

        string GetPXmass(int planeIdx) 
        {
            // For Result or Tuning with MassTest 2, Coeficient 0.5 and MassUnit "g", this shows "m
            // = 1.0000 g". With MassTest 0 the factor is 1 and it shows "k = 0.5000". Other types
            // show Disbalance as a percentage instead.
            string format = IsResult || IsTunning ? MassTest > 0 ? "m = {0:0.0000} {1}":"k = {0:0.0000}" : "{0:0.0000} %";
            double mass = MassTest > 0 ? MassTest : 1;
            return FormattedValueAB(IsResult || IsTunning ? BalancePlanes[planeIdx].Coeficient * mass : BalancePlanes[planeIdx].Disbalance, format, true, MassUnit);
        }

        string GetPXmN(int planeIdx, int massIdx) 
        {
            return FormattedBalanceAngles(BalancePlanes[planeIdx].BalanceMasses[massIdx].Angle, "{0:0.00}", BalanceAnglesValid);
        }

        /// <summary>
        /// The angle-validity check comes before FormattedValueAB, so "!ERROR" appears even before
        /// any results exist.
        /// </summary>
        string FormattedBalanceAngles(double d, string fmt, bool anglesValid) 
        {
            if (!anglesValid)
            {
                return "!ERROR";
            }
            return FormattedValueAB(d, fmt, true);
        }

        /// <summary>
        /// Returns empty when there are no results or force is false. val2 is passed as the second
        /// format argument only when it is non-empty.
        /// </summary>
        string FormattedValueAB(double d, string fmt, bool force, string val2 = null) 
        {
            if (!HasResults || !force)
            {
                return "";
            }
            if (!string.IsNullOrEmpty(val2))
            {
                return string.Format(fmt, d, val2);
            }
            return string.Format(fmt, d);
        }

        public void ChangeSpeedUnit(int unitIdx) 
        {
            RotationUnitIndex = unitIdx;
        }

        public void ChangeVibrationUnit(int planeNr, int unitIdx) 
        {
            BalancePlanes[planeNr].VibrationUnitIndex = unitIdx;
            // A vibration unit change affects only the vibration strings, so only those four names
            // are raised.
            RaisePropertyChanged("PA1", "PB1", "PC1", "PD1");
        }

        /// <summary>
        /// Array assignment in UpdateFromPlaneMeasurementData replaces these by reference, so
        /// afterwards they share the arrays of the passed measurement.
        /// </summary>
        public double[] VectorComponentRatio = new double[2];
        public int[] VectorComponentAngle = new int[2];

        public void UpdateFromPlaneMeasurementData(BalanceCalculation.Measurement bcMsr, Measure msr, int planeNr) 
        {
            if (bcMsr == null)
            {
                return;
            }

            // An out-of-range plane index leaves every field unchanged and raises no notification.
            if (planeNr < 0 || planeNr >= BalancePlane.MaxCount)
            {
                return;
            }

            BalanceAnglesValid = bcMsr.BalanceAnglesValid;
            VectorComponentAngle = bcMsr.VectorComponentAngle;
            VectorComponentRatio = bcMsr.VectorComponentRatio;

            MeasurementType = bcMsr.MeasurementType;
            description = bcMsr.Description;
            speedRpm = bcMsr.Speed[UnitsSpeed.Rpm.Idx()];
            speedHz = bcMsr.Speed[UnitsSpeed.Hz.Idx()];
            // The plane is first set up from bcMsr, then also from msr when one is given.
            BalancePlanes[planeNr].SetupOwnMeasurement(bcMsr);
            if (msr != null)
            {
                BalancePlanes[planeNr].SetupOwnMeasurement(planeNr, msr);
            }

            // HasResults is set only after all data is stored, so handlers reading the properties
            // during the notifications below see filled values.
            HasResults = true;
            RaisePropertyChanged("PA1", "PA2", "PA3", "PAm1", "PAm2", "PAm3", "PAm4", "PB1", "PB2", "PB3", "PBm1", "PBm2", "PBm3",
                "PBm4", "PC1", "PC2", "PC3", "PCm1", "PCm2", "PCm3", "PCm4", "PD1", "PD2", "PD3", "PDm1", "PDm2", "PDm3", "PDm4", "Name", "Speed");
        }

        /// <summary>
        /// sensors needs at least BalancePlane.MaxCount entries; each plane gets this instance as
        /// its owner.
        /// </summary>
        public BalanceMeasurement(int massCnt, Sensor[] sensors) 
        {
            BalancePlanes = new BalancePlane[BalancePlane.MaxCount];
            BalanceAnglesValid = true;
            massCount = massCnt;
            HasResults = false;
            MeasurementType = MeasurementTypeEnum.Undefined;
            description = "";
            rotationUnitIndex = 0;
            BalanceAnglesValid = true;
            for (int i = 0; i < BalancePlane.MaxCount; i++)
            {
                BalancePlanes[i] = new BalancePlane(sensors[i], massCount, this);
            }
        }

        /// <summary>
        /// Copies only the mass angles, plane by plane, up to this instance's massCount, so sbm
        /// needs at least that many masses per plane.
        /// </summary>
        public void CopyMassSettings(BalanceMeasurement sbm) 
        {
            for (int i = 0; i < BalancePlane.MaxCount; i++)
            {
                for (int j = 0; j < massCount; j++)
                {
                    BalancePlanes[i].BalanceMasses[j].Angle = sbm.BalancePlanes[i].BalanceMasses[j].Angle;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Each name is raised separately, in the order given.
        /// </summary>
        protected void RaisePropertyChanged(params string[] propertyNames)
        {
            if (propertyNames == null)
            {
                throw new System.ArgumentNullException("propertyNames");
            }

            foreach (string s in propertyNames)
            {
                RaisePropertyChanged(s);
            }
        }
    }
}
