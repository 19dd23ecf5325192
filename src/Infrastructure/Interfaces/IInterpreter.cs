/*
 * Declares a decoder that turns a range of raw integer samples into indexed items. It maps between
 * item and sample indices, formats item text and carries brushes for display. Its settings are
 * stored per pin in an OptionBag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Infrastructure.Calculations;
using Infrastructure.Base;

namespace Infrastructure.Interfaces
{
    public interface IInterpreter
    {
        event EventHandler<EventArgs> DataInterpreted;
        int Length { get; }
        string Name { get; set; }
        InterpreterFormatType Format { get; set; }
        SolidColorBrush EnvelopeBrush { get; set; }
        SolidColorBrush TextBrush { get; set; }
        SolidColorBrush ErrorBrush { get; set; }
        SolidColorBrush WarningBrush { get; set; }
        List<int> ChannelList { get; set; }

        InterpreterType GetInterpreterType();
        string GetInterpreterTypeName();
        /// <summary>
        /// This and GetInterpreterIndex take opposite index kinds, item index here and data index
        /// there.
        /// </summary>
        int GetDataIndex(int index);
        int GetInterpreterIndex(int dataindex);
        void InterpretData(int[] Data, int begin, int end, Measure msr);

        bool IsInterpreterDataEmpty(int index);
        string FormattedItemValue(int index);

        // options, store and restore settings
        void SetDefaults(OptionBag bag, int pin);
        void ReadOptions(OptionBag bag, int pin);
        void WriteOptions(OptionBag bag, int pin);

        /// <summary>
        /// DigitalChannelList, ilist, inactiveilist and dchannel are typed as object, so an
        /// implementation must cast them to the types it expects.
        /// </summary>
        int RunConfiguration(ViewModelCoordinatorBase crd, int itemnumber, object DigitalChannelList, object ilist, object inactiveilist, object dchannel);
    }

}
