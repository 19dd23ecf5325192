/*
 * Reads the selected digital channels as one parallel bus. For each sample in a range, it masks
 * out the selected channel bits and records an item whenever that masked value changes. The item's
 * value packs the channel bits into consecutive bits in ChannelList order. Values are formatted as
 * hex, decimal, binary or per-byte ASCII characters.
 */
using System;
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Calculations;

namespace ComponentsWPF.Interpreters
{
    public class InterpreterBus : InterpreterBase<uint>
    {
        public InterpreterBus(int mxchns)
            : base(mxchns)
        {

        }

        public override InterpreterType GetInterpreterType()
        {
            return InterpreterType.itBus;
        }

        /// <summary>
        /// The static coordinator is set only while the dialog's view model is constructed and is
        /// cleared before RunDialog runs.
        /// </summary>
        public override int RunConfiguration(ViewModelCoordinatorBase crd, int itemnumber, object DigitalChannelList, object ilist, object inactiveilist, object dchannel)
        {
            ViewModelBase.CurrentCoordinator = crd;

            ComponentsWPF.Device.ViewModels.InterpreterBusViewModel int_bus_vm = new Device.ViewModels.InterpreterBusViewModel();
            ViewModelBase.CurrentCoordinator = null;

            return int_bus_vm.RunDialog(this, itemnumber, DigitalChannelList, ilist, inactiveilist, dchannel);
        }

        public override void InterpretData(Int32[] Data, int begin, int end, Measure msr)
        {
            // The base call runs first, before any items for this range are added.
            base.InterpretData(Data, begin, end, msr);

            // One bit per selected channel; for example, channels 3 and 5 give 0x28.
            uint selected_mask = 0;
            for (int i = 0; i < ChannelList.Count; i++)
            {
                selected_mask |= (uint)(1 << ChannelList[i]);
            }

            // The complement of the first masked sample can never equal that masked sample, so an
            // item is always recorded at begin.
            uint prev_value = unchecked((uint)~(selected_mask & Data[begin]));

            for (int l = begin; l <= end; l++)
            {
                if (prev_value != (Data[l] & selected_mask))
                {
                    prev_value = (uint)Data[l] & selected_mask;
                    uint bus_mask = 0;
                    // Bit i of the bus value is set when channel ChannelList[i] is high. With
                    // ChannelList [5,3], a sample with only bit 5 set gives 1, and one with only
                    // bit 3 set gives 2.
                    for (int i = 0; i < ChannelList.Count; i++)
                    {
                        if ((prev_value & (1 << ChannelList[i])) != 0)
                            bus_mask |= (uint)(1 << i);
                    }

                    AddInterpreterItem(l, bus_mask);
                }
            }

            // Raised once, after the whole range from begin to end inclusive has been scanned.
            RaiseDataInterpreted();
        }

        protected override string FormattedValue(uint val)
        {
            // Stays empty for any Format not handled below.
            string res = "";

            switch (Format)
            {
                case InterpreterFormatType.HEX:
                    // X2 pads to at least two hex digits; wider values print in full, for example
                    // 0x1A3.
                    return string.Format("0x{0:X2}", val);
                case InterpreterFormatType.DEC:
                    return Convert.ToString(val);
                case InterpreterFormatType.BIN:
                    return Convert.ToString(val, 2) + "b";
                case InterpreterFormatType.ASCII:
                    // One character per started byte of bus width, low byte first.
                    for (int i = 0; i < (this.ChannelList.Count + 7) / 8; i++)
                    {
                        // The byte cast keeps the low 8 bits of each shifted value. For 12
                        // channels, (12+7)/8 gives 2 characters, low byte first.
                        res += ASCII_table[(byte)(val >> (8 * i))];
                    }
                    break;
            }

            return res;
        }

   }
}
