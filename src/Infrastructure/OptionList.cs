using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Infrastructure
{
    /// <summary>
    /// One entry of an option list: the text shown (a string or a Tuple of number and unit), the
    /// value stored, and a work-mode mask that decides under which work modes it is offered.
    /// </summary>
    public class OptionItem : INotifyPropertyChanged
    {
        private bool _isvisible = true;

        public OptionItem(OptionListKey key, int order, object displayvalue, object payload, int workmodemask = 0)
        {
            Key = key;
            Order = order;
            DisplayValue = displayvalue;
            PayLoad = payload;
            WorkModeMask = workmodemask;
        }

        public OptionListKey Key { get; private set; }
        public int Order { get; private set; }
        public object DisplayValue { get; private set; }
        public object PayLoad { get; private set; }
        public int WorkModeMask { get; private set; }

        /// <summary>
        /// False while the list's work mode hides this entry.
        /// </summary>
        public bool IsVisible
        {
            get { return _isvisible; }
            internal set { _isvisible = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsVisible")); }
        }

        public int GetIntPayload()
        {
            return Convert.ToInt32(PayLoad);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Work modes with a meaning of their own.
    /// </summary>
    public static class OptionListFilter
    {
        /// <summary>Work mode 0 offers every entry.</summary>
        public const int olfDisplayShowAll = 0;
    }

    /// <summary>
    /// The entries of one option list, indexed as the combo boxes show them. Work mode 0 offers
    /// every entry; any other work mode offers only the entries whose mask shares a bit with it.
    /// A list built with clone gets its own entries, so filtering it leaves the shared list alone.
    /// </summary>
    public class OptionList : IEnumerable<OptionItem>
    {
        private readonly OptionItem[] items;
        private int workmode;

        public OptionList(OptionItem[] items, bool clone = false)
        {
            this.items = clone ? items.Select(i => new OptionItem(i.Key, i.Order, i.DisplayValue, i.PayLoad, i.WorkModeMask)).ToArray() : items;
        }

        public OptionItem this[int index]
        {
            get { return items[index]; }
        }

        public int Count
        {
            get { return items.Length; }
        }

        public int WorkMode
        {
            get { return workmode; }
            set
            {
                workmode = value;
                foreach (OptionItem item in items)
                    item.IsVisible = IsOffered(item);
            }
        }

        /// <summary>
        /// Index of the first entry whose value is payload, or -1.
        /// </summary>
        public int GetIndex(int payload)
        {
            return Array.FindIndex(items, i => i.PayLoad is IConvertible && Convert.ToInt32(i.PayLoad) == payload);
        }

        /// <summary>
        /// Keeps an index that the work mode offers; otherwise moves it to the next offered entry
        /// after it, else the nearest one before it, else 0.
        /// </summary>
        public int CheckSelected(int index)
        {
            return FindOffered(index, 1);
        }

        /// <summary>
        /// As CheckSelected, but looks before the index first.
        /// </summary>
        public int CheckSelectedDown(int index)
        {
            return FindOffered(index, -1);
        }

        private int FindOffered(int index, int step)
        {
            index = Math.Max(0, Math.Min(index, items.Length - 1));
            for (int i = index; i >= 0 && i < items.Length; i += step)
                if (IsOffered(items[i])) return i;
            for (int i = index; i >= 0 && i < items.Length; i -= step)
                if (IsOffered(items[i])) return i;
            return 0;
        }

        private bool IsOffered(OptionItem item)
        {
            return workmode == OptionListFilter.olfDisplayShowAll || (item.WorkModeMask & workmode) != 0;
        }

        public IEnumerator<OptionItem> GetEnumerator()
        {
            return ((IEnumerable<OptionItem>)items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
