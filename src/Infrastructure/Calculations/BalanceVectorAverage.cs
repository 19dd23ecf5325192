/*
 * Keeps a running mean of the most recent complex vectors in a ring buffer. The window length is
 * read from the balance extra data of the hardware's first history entry on every call, so it can
 * change between calls.
 */
using System.Collections.Generic;
using Infrastructure.Interfaces;
using Infrastructure.MeasureExtraData;

namespace Infrastructure.Calculations
{
    public class BalanceVectorAverage
    {
        private readonly IHardware hardware;
        private byte AverageIndex;
        private int Averages;
        public bool IsVectorAverages
        {
            get
            {
                // A window of one means no averaging is done.
                if ((this.hardware.History[0].ExtraData as BalanceExtraData).Averages == 1)
                    return false;
                else
                    return true;
            }
        }

        #region --  Variables  --
        private List<Complex> AverageData = new List<Complex>();
        #endregion

        public BalanceVectorAverage(IHardware hardware)
        {
            this.hardware = hardware;
        }

        public Complex Get(Complex Vector)
        {
            Complex ret = new Complex(0, 0);
            this.Averages = (this.hardware.History[0].ExtraData as BalanceExtraData).Averages;
            // When the configured window shrinks, entries past the new length are dropped.
            if (AverageData.Count > Averages)
                AverageData.RemoveRange(Averages, AverageData.Count - Averages);
            if (AverageIndex >= Averages) AverageIndex = 0;
            // Until the window is full, the vector is appended; after that it overwrites the
            // oldest slot. For example, with Averages 3 after a, b, c, the next vector d replaces
            // a and the result is (d+b+c)/3.
            if (AverageData.Count < Averages)
                AverageData.Add(Vector);
            else
                AverageData[AverageIndex] = Vector;
            int count = AverageData.Count < Averages ? AverageData.Count : Averages;
            for (byte i = 0; i < count; i++)
                ret += AverageData[i];
            ret.real /= count;
            ret.imaginary /= count;


            AverageIndex++;
            if (AverageIndex == Averages) AverageIndex = 0;
            return ret;
        }
    }
}
