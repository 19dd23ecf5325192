using System;

using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Infrastructure.Base;

namespace Infrastructure.Commands
{
    /// <summary>
    /// A command whose sole purpose is to 
    /// relay its functionality to other
    /// objects by invoking delegates. Its active state
    /// follows the active state of its coordinator.
    /// The default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    /// <typeparam name="T">Parameter type.</typeparam>
    public partial class CoordinatorDelegateCommand<T> : DelegateCommand<T>, IActiveAware
    {
        private ViewModelCoordinatorBase coordinator;

        /// <summary>
        /// Plumbs up IActiveAware command with target.
        /// </summary>
        public CoordinatorDelegateCommand(ViewModelCoordinatorBase crd, Action<T> executeMethod)
            : this(crd, executeMethod, o => true)
        {
        }

        public CoordinatorDelegateCommand(ViewModelCoordinatorBase crd, Action<T> executeMethod, Func<T, bool> canExecuteMethod)
            : base(executeMethod, canExecuteMethod)
        {
            coordinator = crd;
            coordinator.IsActiveChanged += coordinator_IsActiveChanged;
        }

        /// <summary>
        /// Active state is read from the coordinator on each query, so it cannot drift from the
        /// screen's state.
        /// </summary>
        bool IActiveAware.IsActive
        {
            get { return coordinator.IsActive; }
            // Setter ignores writes: an active-aware composite can only read the state, never set
            // it.
            set { }
        }

        /// <summary>
        /// Raises IsActiveChanged so an active-aware composite re-evaluates CanExecute when the
        /// screen gains or loses focus.
        /// </summary>
        private void coordinator_IsActiveChanged(object sender, EventArgs e)
        {
            OnIsActiveChanged();
        }
    }


    /// <summary>
    /// A command whose sole purpose is to 
    /// relay its functionality to other
    /// objects by invoking delegates. Its active state
    /// follows the active state of its coordinator.
    /// The default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    public partial class CoordinatorDelegateCommand : DelegateCommand, IActiveAware
    {
        private ViewModelCoordinatorBase coordinator;
        /// <summary>
        /// Plumbs ViewModel active awareness with IActiveAware command with target.
        /// </summary>
        public CoordinatorDelegateCommand(ViewModelCoordinatorBase crd, Action executeMethod)
            : this(crd, executeMethod, () => true)
        {
        }

        public CoordinatorDelegateCommand(ViewModelCoordinatorBase crd, Action executeMethod, Func<bool> canExecuteMethod)
            : base(executeMethod, canExecuteMethod)
        {
            coordinator = crd;
            coordinator.IsActiveChanged += coordinator_IsActiveChanged;
        }

        /// <summary>
        /// Same rule as the generic form: active state is always the coordinator's own.
        /// </summary>
        bool IActiveAware.IsActive
        {
            get { return coordinator.IsActive; }
            set { }
        }

        private void coordinator_IsActiveChanged(object sender, EventArgs e)
        {
            OnIsActiveChanged();
        }


    }
}
