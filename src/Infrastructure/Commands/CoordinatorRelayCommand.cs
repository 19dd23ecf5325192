/*
 * Ties a RelayCommand to a ViewModelCoordinatorBase for Prism's IActiveAware: IsActive is read
 * live from the coordinator, and each coordinator IsActiveChanged is raised again with the command
 * as sender.
 */
using System;
using Infrastructure.Base;
using Microsoft.Practices.Prism;

namespace Infrastructure.Commands
{
    public class CoordinatorRelayCommand<T> : RelayCommand<T>, IActiveAware
    {
        private ViewModelCoordinatorBase coordinator;
        
        public CoordinatorRelayCommand(ViewModelCoordinatorBase crd, Action<T> executeMethod) : this(crd, executeMethod, o => true) { }

        public CoordinatorRelayCommand(ViewModelCoordinatorBase crd, Action<T> executeMethod, Predicate<T> canExecuteMethod)
            : base(executeMethod, canExecuteMethod)
        {
            coordinator = crd;
            // The coordinator's event now holds a reference to this command, so the command stays
            // alive as long as the coordinator does.
            coordinator.IsActiveChanged += coordinator_IsActiveChanged;
        }

        /// <summary>
        /// Assignments are ignored, so active state changes only through the coordinator.
        /// </summary>
        bool IActiveAware.IsActive { get { return coordinator.IsActive; } set { } }

        private void coordinator_IsActiveChanged(object sender, EventArgs e)
        {
            OnIsActiveChanged();
        }

        protected virtual void OnIsActiveChanged()
        {
            var handler = IsActiveChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public virtual event EventHandler IsActiveChanged;
    }
}
