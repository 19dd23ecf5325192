/*
 * Internal class grouping converter signatures that take per-channel gains, two analog sample
 * arrays and unsigned 32-bit digital words.
 */
using System;
using Infrastructure.Interfaces;

namespace Infrastructure
{
    class HardwareDataConverters
    {
        public void Analog2chDigital16ch(Double Gain0, Double Gain1, Double[] AchData, Double[] BchData, UInt32[] Ddata)
        {
        }

        public void Analog2ch(Double Gain0, Double Gain1, Double[] AchData, Double[] BchData)
        {
        }

        public void Digital16ch(UInt32[] Ddata)
        {
        }
    }
}
