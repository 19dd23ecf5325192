/*
 * Immutable event payload that pairs a plane index with a vibration unit. Both are set once in the
 * constructor and only read afterwards, and the index is stored without any range check.
 */
using System;
using Infrastructure.Calculations.Enums;

namespace Infrastructure.Events
{
    public class BalanceDisplayedVibrationChangedEventArgs
    {
        private readonly int planeIdx;
        private readonly UnitsVibration unit;

        public BalanceDisplayedVibrationChangedEventArgs(Int32 planeIdx, UnitsVibration unit)
        {
            this.unit = unit;
            this.planeIdx = planeIdx; 
        }

        public UnitsVibration Unit
        {
            get
            {
                return unit;
            }
        }

        public Int32 PlaneIdx
        {
            get
            {
                return planeIdx;
            }
        }
    }
}
