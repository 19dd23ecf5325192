using System;
using System.Collections.Generic;
using Infrastructure.Base;
using Infrastructure.Events;

namespace Infrastructure.Calculations
{
    /// <summary>
    /// Keeps the cursor positions (in samples) of one group of views: the signal views, or the FFT
    /// views when built with isfft. A NewCursorPosition published for this group (or for no group,
    /// from the same kind of view) is stored and passed on as CursorPositionMoved, which the
    /// views and readouts follow. A cursor never placed reads as -1.
    /// </summary>
    public class CursorGroup : ViewModelBase
    {
        private readonly Dictionary<CursorType, int> positions = new Dictionary<CursorType, int>();
        private Measure UsedMeasure;

        public CursorGroup(int tg, bool isfft = false)
            : base(tg)
        {
            IsFFT = isfft;
            if (Coordinator != null)
                SubscribeEvents();
        }

        private void SubscribeEvents()
        {
            Coordinator.LocalEventAggregator.GetEvent<NewCursorPosition>().Subscribe(OnNewCursorPosition, true);
        }

        public override void DeregisterComponents()
        {
            if (Coordinator != null)
                Coordinator.LocalEventAggregator.GetEvent<NewCursorPosition>().Unsubscribe(OnNewCursorPosition);
            base.DeregisterComponents();
        }

        public string Signature { get; set; }

        public bool IsFFT { get; private set; }

        /// <summary>
        /// Samples a cursor can stand on: the capture for a signal group, the FFT bins for an FFT
        /// group; 0 without a measure.
        /// </summary>
        private int Length
        {
            get
            {
                if (UsedMeasure == null)
                    return 0;
                return IsFFT ? UsedMeasure.FftBufferSize : UsedMeasure.BufferSize;
            }
        }

        /// <summary>
        /// Takes the new measure, brings every placed cursor inside it and republishes the
        /// positions, so the readouts show the values of the new data.
        /// </summary>
        public void InitFromMeasure(Measure msr)
        {
            UsedMeasure = msr;
            if (UsedMeasure == null)
                return;
            foreach (CursorType ct in new List<CursorType>(positions.Keys))
            {
                SetCursorPositionSamples(ct, positions[ct]);
                if (Coordinator != null)
                    PublishMoved(ct);
            }
        }

        public int GetCursorPositionSamples(CursorType ct)
        {
            int pos;
            if (positions.TryGetValue(ct, out pos))
                return pos;
            return -1;
        }

        /// <summary>
        /// Stores the position, kept inside the measure when there is one.
        /// </summary>
        public void SetCursorPositionSamples(CursorType ct, int pos)
        {
            int len = Length;
            if (len > 0 && pos >= len)
                pos = len - 1;
            if (pos < 0)
                pos = 0;
            positions[ct] = pos;
        }

        /// <summary>
        /// Distance between two placed cursors in samples, whichever comes first; 0 when one of
        /// them is not placed.
        /// </summary>
        public int GetCursorDifferenceSamples(CursorType ct1, CursorType ct2)
        {
            int p1 = GetCursorPositionSamples(ct1);
            int p2 = GetCursorPositionSamples(ct2);
            if (p1 < 0 || p2 < 0)
                return 0;
            return Math.Abs(p2 - p1);
        }

        /// <summary>
        /// Position of a cursor in the unit asked for: time from the capture start, its inverse
        /// as frequency (the bin frequency in an FFT group), the sample number, or the channel
        /// value under the cursor.
        /// </summary>
        public string GetCursorPosition(CursorType ct, CursorUnitType cut)
        {
            int pos = GetCursorPositionSamples(ct);
            if (UsedMeasure == null || pos < 0)
                return GetCursorPositionEmpty(cut);
            switch (cut)
            {
                case CursorUnitType.Time:
                    return FormatValue(Measure.GetTimeForSampleCount(pos, UsedMeasure.SamplingRate), "s", cut);
                case CursorUnitType.Frequency:
                    if (IsFFT)
                        return FormatValue(Measure.FftXunitLinear(pos, UsedMeasure.SamplingRate, UsedMeasure.FftBufferSize), "Hz", cut);
                    return FormatValue(Measure.GetFreqForSampleCount(pos, UsedMeasure.SamplingRate), "Hz", cut);
                case CursorUnitType.SamplesCount:
                    return pos.ToString();
                case CursorUnitType.VoltageChannelA:
                    return FormatVoltage((int)Channel.A, pos, cut);
                case CursorUnitType.VoltageChannelB:
                    return FormatVoltage((int)Channel.B, pos, cut);
            }
            return GetCursorPositionEmpty(cut);
        }

        /// <summary>
        /// Difference from the first cursor to the second: the time between them and its inverse
        /// as frequency (the bin span in an FFT group), the samples between them, or the change
        /// of the channel value.
        /// </summary>
        public string GetCursorDifference(CursorType ct1, CursorType ct2, CursorUnitType cut)
        {
            int p1 = GetCursorPositionSamples(ct1);
            int p2 = GetCursorPositionSamples(ct2);
            if (UsedMeasure == null || p1 < 0 || p2 < 0)
                return GetCursorDifferenceEmpty(cut);
            int dif = Math.Abs(p2 - p1);
            switch (cut)
            {
                case CursorUnitType.Time:
                    return FormatValue(Measure.GetTimeForSampleCount(dif, UsedMeasure.SamplingRate), "s", cut);
                case CursorUnitType.Frequency:
                    if (IsFFT)
                        return FormatValue(Measure.FftXunitLinear(dif, UsedMeasure.SamplingRate, UsedMeasure.FftBufferSize), "Hz", cut);
                    return FormatValue(Measure.GetFreqForSampleCount(dif, UsedMeasure.SamplingRate), "Hz", cut);
                case CursorUnitType.SamplesCount:
                    return dif.ToString();
                case CursorUnitType.VoltageChannelA:
                    return FormatVoltageDifference((int)Channel.A, p1, p2, cut);
                case CursorUnitType.VoltageChannelB:
                    return FormatVoltageDifference((int)Channel.B, p1, p2, cut);
            }
            return GetCursorDifferenceEmpty(cut);
        }

        /// <summary>
        /// The text shown while there is no measure or no placed cursor.
        /// </summary>
        public static string GetCursorPositionEmpty(CursorUnitType cut)
        {
            switch (cut)
            {
                case CursorUnitType.Time:
                    return "- s";
                case CursorUnitType.Frequency:
                    return "- Hz";
                case CursorUnitType.VoltageChannelA:
                case CursorUnitType.VoltageChannelB:
                    return "- V";
            }
            return "-";
        }

        public static string GetCursorDifferenceEmpty(CursorUnitType cut)
        {
            return GetCursorPositionEmpty(cut);
        }

        private static string FormatValue(double value, string unit, CursorUnitType cut)
        {
            // Frequency of a zero span is infinite: shown as empty.
            if (double.IsInfinity(value) || double.IsNaN(value))
                return GetCursorPositionEmpty(cut);
            return Helpers.GetRoundedCursorValueWithUnit(value, unit);
        }

        private string FormatVoltage(int chn, int pos, CursorUnitType cut)
        {
            if (chn >= UsedMeasure.AnalogChannelsCount)
                return GetCursorPositionEmpty(cut);
            return FormatValue(UsedMeasure.GetVoltage(chn, pos, IsFFT) / 1000, "V", cut);
        }

        private string FormatVoltageDifference(int chn, int p1, int p2, CursorUnitType cut)
        {
            if (chn >= UsedMeasure.AnalogChannelsCount)
                return GetCursorDifferenceEmpty(cut);
            return FormatValue((UsedMeasure.GetVoltage(chn, p2, IsFFT) - UsedMeasure.GetVoltage(chn, p1, IsFFT)) / 1000, "V", cut);
        }

        /// <summary>
        /// The payload is a Tuple of the FFT flag, the cursor, the position and the group.
        /// </summary>
        private void OnNewCursorPosition(object ob)
        {
            Tuple<bool, CursorType, int, CursorGroup> tp = ob as Tuple<bool, CursorType, int, CursorGroup>;
            if (tp == null)
                return;
            if (tp.Item4 == null ? tp.Item1 != IsFFT : !object.Equals(tp.Item4, this))
                return;
            SetCursorPositionSamples(tp.Item2, tp.Item3);
            PublishMoved(tp.Item2);
        }

        private void PublishMoved(CursorType ct)
        {
            Coordinator.LocalEventAggregator.GetEvent<CursorPositionMoved>().Publish(new Tuple<bool, CursorType, int, CursorGroup>(IsFFT, ct, GetCursorPositionSamples(ct), this));
        }
    }
}
