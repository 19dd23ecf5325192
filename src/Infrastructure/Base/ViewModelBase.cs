/*
 * Abstract base for view models that raises property-change notifications and routes option writes
 * and sync requests through a coordinator. Unless one is passed in, each instance takes the static
 * CurrentCoordinator when it is built, so that property must be set first or Coordinator stays
 * null. Virtual hooks for options, start and stop, zoom and cursor jumps default to doing nothing
 * or returning false.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Infrastructure.Events;
using Microsoft.Practices.Prism.Events;

namespace Infrastructure.Base
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public ViewModelBase()
        {
            DisplayName = ToString();
            // The shared coordinator is copied once here, so assigning CurrentCoordinator later
            // does not change view models that already exist.
            Coordinator = CurrentCoordinator;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the display name and the shared coordinator
        /// are set before Tag.
        /// </summary>
        public ViewModelBase(int tg)
            : this()
        {
            Tag = tg;
        }

        /// <summary>
        /// Takes the given coordinator instead of the shared one; null leaves the view model
        /// without a coordinator.
        /// </summary>
        public ViewModelBase(ViewModelCoordinatorBase crd)
        {
            DisplayName = ToString();
            Coordinator = crd;
        }

        /// <summary>
        /// Static, so one value is shared by every view model built with the parameterless or tag
        /// constructors.
        /// </summary>
        public static ViewModelCoordinatorBase CurrentCoordinator { get; set; }

        public virtual ViewModelCoordinatorBase Coordinator { get; set; }

        public virtual void DeregisterComponents()
        {
        }

        public int Tag { get; set; }

        #region DisplayName

        public virtual string DisplayName { get; protected set; }

        #endregion // DisplayName

        #region Set options

        protected void SetOption(string k, object o)
        {
            // The option is silently dropped when there is no coordinator or it has no
            // HardwareOptions.
            if (Coordinator != null && Coordinator.HardwareOptions != null)
                Coordinator.HardwareOptions.SetOption(k, o);
        }

        protected void SetOption(string k, int idx, object o)
        {
            if (Coordinator != null && Coordinator.HardwareOptions != null)
                Coordinator.HardwareOptions.SetOption(k, idx, o);
        }

        protected void SetOption(string k, int idx, int idy, object o)
        {
            if (Coordinator != null && Coordinator.HardwareOptions != null)
                Coordinator.HardwareOptions.SetOption(k, idx, idy, o);
        }

        protected void RequestOptionsSync(string opt)
        {
            // There is no null check here, so this needs a Coordinator with a
            // LocalEventAggregator. It publishes this view model paired with the option name.
            Coordinator.LocalEventAggregator.GetEvent<OptionsSyncRequired>().Publish(new Tuple<ViewModelBase, string>(this, opt));
        }

        #endregion

        #region Default method implementations for handling UI state

        public virtual void SetDefaults(OptionBag bag) { }

        public virtual void ReadOptions(OptionBag bag) { }

        public virtual void WriteOptions(OptionBag bag) { }

        public virtual void Start() { }

        /// <summary>
        /// Overrides should call the base method to keep DeregisterComponents running on stop.
        /// </summary>
        public virtual void Stop() { DeregisterComponents(); }

        public virtual bool CanZoom(ZoomType zt) 
        { 
            return false; 
        }

        public virtual bool ZoomAreaChecked() 
        { 
            return false; 
        }

        public virtual void Zoom(ZoomType zt, int mult) { }

        public virtual bool CanJumpToCursor(CursorType ct)
        {
            return false;
        }

        public virtual void JumpToCursor(CursorType ct) { }

        public virtual void JumpToPos(int cpos, bool adj) {}

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps the null check and the call on the same value,
            // even if a handler unsubscribes in between.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(Helpers.GetPropertyName(property));
        }

        protected void RaisePropertyChanged(params string[] propertyNames)
        {
            // A null array throws. An empty array raises nothing, and each name is raised in
            // order, duplicates included.
            if (propertyNames == null)
                throw new ArgumentNullException("propertyNames");

            foreach (string name in propertyNames)
            {
                RaisePropertyChanged(name);
            }
        }

        #endregion
    }
}
