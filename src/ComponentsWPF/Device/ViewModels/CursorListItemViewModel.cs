/*
 * Holds the display data for one entry in a list of cursors: its kind, header text, colour brush,
 * a checked flag and a link to the owning view model. Only the checked flag can change after
 * construction, and each assignment raises a property-change notification so a bound control can
 * follow it.
 */
namespace ComponentsWPF.Device.ViewModels
{
    using Infrastructure;
    using Infrastructure.Base;
    using System.Windows.Media;

    using Infrastructure.Resources;
    using Infrastructure.Events;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Regions;
    using CommonServiceLocator;

    public class CursorListItemViewModel : ViewModelBase
    {
        public CursorListItemViewModel(CursorType ck,
            string hdr, Brush cc, bool chk, ViewModelBase p)
        {
            CursorKind = ck;
            Header = hdr;
            CursorColor = cc;
            IsChecked = chk;
            Parent = p;
        }

        internal object ParentList { get; set; }
        internal ViewModelBase Parent { get; private set; }
        public CursorType CursorKind { get; private set; }

        public string Header { get; private set; }
        public Brush CursorColor { get; private set; }
        /// <summary>
        /// Returns the item itself, so a binding path can pass on the whole object rather than one
        /// of its values.
        /// </summary>
        public object ThisObject { get { return this; } }
        private bool _ischecked;
        public bool IsChecked { get { return _ischecked; } set { _ischecked = value; RaisePropertyChanged("IsChecked"); } }

    }
}
