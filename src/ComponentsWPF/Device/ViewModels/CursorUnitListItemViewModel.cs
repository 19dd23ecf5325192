/*
 * One checkable entry in a list of cursor units, holding its unit type, header text and parent
 * view model; IsChecked and IsEnabled raise change notifications so bound controls refresh.
 */
using Infrastructure;
using Nini.Config;
using Infrastructure.Base;

namespace ComponentsWPF.Device.ViewModels
{
    public class CursorUnitListItemViewModel : ViewModelBase
    {
        internal object ParentList { get; set; }

        internal ViewModelBase Parent { get; private set; }

        public CursorUnitType CursorUnit { get; private set; }

        public string Header { get; private set; }

        /// <summary>
        /// Returns the instance itself, so a binding can pass the whole item as a value, for
        /// example as a command parameter.
        /// </summary>
        public object ThisObject
        {
            get
            {
                return this;
            }
        }

        private bool _ischecked;
        public bool IsChecked { get { return _ischecked; } set { _ischecked = value; RaisePropertyChanged("IsChecked"); } }

        private bool _isenabled;
        public bool IsEnabled { get { return _isenabled; } set { _isenabled = value; RaisePropertyChanged("IsEnabled"); } }

        /// <summary>
        /// Items always start enabled; the initial checked state goes through the property setter
        /// and so raises a notification.
        /// </summary>
        public CursorUnitListItemViewModel(CursorUnitType cut, string hdr, bool chk, ViewModelBase p)
        {
            this.CursorUnit = cut;
            this.Header = hdr;
            this.IsChecked = chk;
            this.Parent = p;
            this.IsEnabled = true;
        }
    }
}
