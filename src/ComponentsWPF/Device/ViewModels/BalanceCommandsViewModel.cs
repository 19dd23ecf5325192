/*
 * View model that passes its tg argument to the base and carries one Signature string.
 */
namespace ComponentsWPF.Device.ViewModels
{
    using Infrastructure.Base;


    public class BalanceCommandsViewModel : ViewModelBase
    {
        #region Private members

        private string _signature;

        #endregion


        #region Constructors

        public BalanceCommandsViewModel(int tg)
            : base(tg)
        {
        }

        #endregion


        #region Public properties

        /// <summary>
        /// Assigning Signature raises no change notification, so bound views do not see later
        /// changes.
        /// </summary>
        public string Signature
        {
            get
            {
                return _signature;
            }

            set
            {
                _signature = value;
            }
        }

        #endregion
    }
}
