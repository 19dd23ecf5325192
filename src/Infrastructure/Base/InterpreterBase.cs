using System;
using System.Collections.Generic;
using System.Windows.Media;
using Infrastructure.Calculations;
using Infrastructure.Interfaces;

namespace Infrastructure.Base
{
    /// <summary>
    /// Common part of every decoder: the item store the decoders fill, the mapping between data
    /// positions and items, and the options every decoder keeps (name, format, brushes, channels).
    /// An item starts at its data position and lasts until the next item; an item added without a
    /// value is empty and is drawn as a plain line.
    /// </summary>
    public abstract class InterpreterBase<T> : IInterpreter
    {
        private static readonly string[] ControlNames =
        {
            "NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK", "BEL", "BS", "HT", "LF", "VT", "FF", "CR", "SO", "SI",
            "DLE", "DC1", "DC2", "DC3", "DC4", "NAK", "SYN", "ETB", "CAN", "EM", "SUB", "ESC", "FS", "GS", "RS", "US",
            "SP"
        };

        /// <summary>
        /// Display text of every byte value; control codes are shown by their names.
        /// </summary>
        protected static readonly string[] ASCII_table = BuildAsciiTable();

        private readonly int maxchannels;
        private readonly List<int> positions = new List<int>();
        private readonly List<T> values = new List<T>();
        private readonly List<bool> filled = new List<bool>();

        /// <summary>
        /// mxchns is the digital channel count; it is part of every option name, as in the channel
        /// list.
        /// </summary>
        protected InterpreterBase(int mxchns)
        {
            maxchannels = mxchns;
            ChannelList = new List<int>();
        }

        public event EventHandler<EventArgs> DataInterpreted;

        public int Length { get { return positions.Count; } }
        public string Name { get; set; }
        public InterpreterFormatType Format { get; set; }
        public SolidColorBrush EnvelopeBrush { get; set; }
        public SolidColorBrush TextBrush { get; set; }
        public SolidColorBrush ErrorBrush { get; set; }
        public SolidColorBrush WarningBrush { get; set; }
        public List<int> ChannelList { get; set; }

        public abstract InterpreterType GetInterpreterType();
        public abstract int RunConfiguration(ViewModelCoordinatorBase crd, int itemnumber, object DigitalChannelList, object ilist, object inactiveilist, object dchannel);
        protected abstract string FormattedValue(T value);

        /// <summary>
        /// Text of the decoder kind, as the decoder list shows it.
        /// </summary>
        public string GetInterpreterTypeName()
        {
            OptionList list = OptionLists.GetOptionList(OptionListKey.olkInterpreter);
            int index = list.GetIndex((int)GetInterpreterType());
            return index < 0 ? "" : list[index].DisplayValue.ToString();
        }

        #region Items

        /// <summary>
        /// Clears the items; each decoder calls it first and then adds its items in data order.
        /// </summary>
        public virtual void InterpretData(int[] Data, int begin, int end, Measure msr)
        {
            positions.Clear();
            values.Clear();
            filled.Clear();
        }

        /// <summary>
        /// Adds an empty item (a boundary) at pos.
        /// </summary>
        protected void AddInterpreterItem(int pos)
        {
            positions.Add(pos);
            values.Add(default(T));
            filled.Add(false);
        }

        protected void AddInterpreterItem(int pos, T value)
        {
            positions.Add(pos);
            values.Add(value);
            filled.Add(true);
        }

        /// <summary>
        /// Data position of the last item, -1 while there is none.
        /// </summary>
        protected int LastDataPosition
        {
            get { return positions.Count > 0 ? positions[positions.Count - 1] : -1; }
        }

        protected T GetLastInterpreterItemValue()
        {
            return values.Count > 0 ? values[values.Count - 1] : default(T);
        }

        protected void DeleteLastInterpreterItem()
        {
            if (positions.Count <= 0)
                return;
            positions.RemoveAt(positions.Count - 1);
            values.RemoveAt(values.Count - 1);
            filled.RemoveAt(filled.Count - 1);
        }

        /// <summary>
        /// Gives the last item a value; an empty item becomes a filled one.
        /// </summary>
        protected void ChangeLastInterpreterItemValue(T value)
        {
            if (positions.Count <= 0)
                return;
            values[values.Count - 1] = value;
            filled[filled.Count - 1] = true;
        }

        protected void RaiseDataInterpreted()
        {
            if (DataInterpreted != null)
                DataInterpreted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Data position where item index starts; 0 outside the items.
        /// </summary>
        public int GetDataIndex(int index)
        {
            return (index >= 0 && index < positions.Count) ? positions[index] : 0;
        }

        /// <summary>
        /// Index of the item that holds data position dataindex: the last item starting at or
        /// before it, the first item for positions before all items, -1 with no items.
        /// </summary>
        public int GetInterpreterIndex(int dataindex)
        {
            int lo = 0;
            int hi = positions.Count - 1;
            int found = positions.Count > 0 ? 0 : -1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                if (positions[mid] <= dataindex)
                {
                    found = mid;
                    lo = mid + 1;
                }
                else
                    hi = mid - 1;
            }
            return found;
        }

        public bool IsInterpreterDataEmpty(int index)
        {
            return index < 0 || index >= filled.Count || !filled[index];
        }

        public string FormattedItemValue(int index)
        {
            return IsInterpreterDataEmpty(index) ? "" : FormattedValue(values[index]);
        }

        #endregion

        #region Options

        /// <summary>
        /// Option names carry the channel count, as the channel list's names do.
        /// </summary>
        protected string OptionNameVersion(string on)
        {
            return OptionBag.OptionNameNumbered(on, maxchannels);
        }

        /// <summary>
        /// The name defaults to the decoder kind and the slot number; no channels are used until
        /// a decoder sets its own.
        /// </summary>
        public virtual void SetDefaults(OptionBag bag, int pin)
        {
            bag.SetOption(OptionNameVersion("ChannelInterpreterName"), pin, string.Format("{0} {1}", GetInterpreterTypeName(), pin + 1));
            bag.SetOption(OptionNameVersion("ChannelInterpreterFormat"), pin, (int)InterpreterFormatType.HEX);
            bag.SetOption(OptionNameVersion("ChannelInterpreterEnvelopeColor"), pin, ColorToInt(Colors.White));
            bag.SetOption(OptionNameVersion("ChannelInterpreterTextColor"), pin, ColorToInt(Colors.Black));
            bag.SetOption(OptionNameVersion("ChannelInterpreterErrorColor"), pin, ColorToInt(Colors.Red));
            bag.SetOption(OptionNameVersion("ChannelInterpreterWarningColor"), pin, ColorToInt(Colors.Orange));
            bag.SetOption(OptionNameVersion("ChannelInterpreterArray"), pin, new int[0]);
        }

        public virtual void ReadOptions(OptionBag bag, int pin)
        {
            Name = bag.StringOption(OptionNameVersion("ChannelInterpreterName"), pin);
            Format = (InterpreterFormatType)bag.IntOption(OptionNameVersion("ChannelInterpreterFormat"), pin);
            EnvelopeBrush = new SolidColorBrush(IntToColor(bag.IntOption(OptionNameVersion("ChannelInterpreterEnvelopeColor"), pin)));
            TextBrush = new SolidColorBrush(IntToColor(bag.IntOption(OptionNameVersion("ChannelInterpreterTextColor"), pin)));
            ErrorBrush = new SolidColorBrush(IntToColor(bag.IntOption(OptionNameVersion("ChannelInterpreterErrorColor"), pin)));
            WarningBrush = new SolidColorBrush(IntToColor(bag.IntOption(OptionNameVersion("ChannelInterpreterWarningColor"), pin)));
            ChannelList = new List<int>((int[])bag.GetOption(OptionNameVersion("ChannelInterpreterArray"), pin));
        }

        public virtual void WriteOptions(OptionBag bag, int pin)
        {
            bag.SetOption(OptionNameVersion("ChannelInterpreterName"), pin, Name);
            bag.SetOption(OptionNameVersion("ChannelInterpreterFormat"), pin, (int)Format);
            bag.SetOption(OptionNameVersion("ChannelInterpreterEnvelopeColor"), pin, ColorToInt(EnvelopeBrush.Color));
            bag.SetOption(OptionNameVersion("ChannelInterpreterTextColor"), pin, ColorToInt(TextBrush.Color));
            bag.SetOption(OptionNameVersion("ChannelInterpreterErrorColor"), pin, ColorToInt(ErrorBrush.Color));
            bag.SetOption(OptionNameVersion("ChannelInterpreterWarningColor"), pin, ColorToInt(WarningBrush.Color));
            bag.SetOption(OptionNameVersion("ChannelInterpreterArray"), pin, ChannelList.ToArray());
        }

        #endregion

        #region Helpers

        private static int ColorToInt(Color c)
        {
            return (c.A << 24) | (c.R << 16) | (c.G << 8) | c.B;
        }

        private static Color IntToColor(int v)
        {
            return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        private static string[] BuildAsciiTable()
        {
            string[] table = new string[256];
            for (int i = 0; i < table.Length; i++)
                table[i] = i < ControlNames.Length ? ControlNames[i] : (i == 127 ? "DEL" : ((char)i).ToString());
            return table;
        }

        #endregion
    }
}
