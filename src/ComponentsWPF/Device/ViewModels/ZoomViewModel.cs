/*
 * View model that implements IZoomer. Its only state is ZoomAreaIsChecked, which raises a change
 * notification on every assignment, even when the value stays the same.
 */
namespace ComponentsWPF.Device.ViewModels
{
    using Infrastructure.Base;
    using Infrastructure.Interfaces;


    public class ZoomViewModel : ViewModelBase, IZoomer
    {
        #region Private members

        private bool _zoomareaischecked;

        #endregion


        #region Constructors

        public ZoomViewModel(int tg)
            : base(tg)
        {
        }

        #endregion


        #region Public properties

        public bool ZoomAreaIsChecked
        {
            get
            {
                return _zoomareaischecked;
            }

            set
            {
                _zoomareaischecked = value;
                RaisePropertyChanged("ZoomAreaIsChecked");
            }
        }

        #endregion
    }
}
