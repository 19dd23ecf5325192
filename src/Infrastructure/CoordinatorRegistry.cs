using System.Collections;
using System.Collections.Generic;
using CommonServiceLocator;
using Infrastructure.Base;
using Infrastructure.Events;
using Microsoft.Practices.Prism.Events;

namespace Infrastructure
{
    /// <summary>
    /// The open coordinators in registration order; registering and unregistering publish
    /// CoordinatorAttached and CoordinatorRemoved.
    /// </summary>
    public class CoordinatorRegistry : IEnumerable<ViewModelCoordinatorBase>
    {
        private readonly List<ViewModelCoordinatorBase> registry;
        private readonly IEventAggregator eventAggregator;

        public CoordinatorRegistry()
        {
            registry = new List<ViewModelCoordinatorBase>();
            eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
        }

        public int Count
        {
            get { return registry.Count; }
        }

        public void Register(ViewModelCoordinatorBase crd)
        {
            // The same instance is listed once; names are made unique by the coordinator itself.
            if (!registry.Contains(crd))
            {
                registry.Add(crd);
                eventAggregator.GetEvent<CoordinatorAttached>().Publish(crd);
            }
        }

        public void UnRegister(ViewModelCoordinatorBase crd)
        {
            if (registry.Remove(crd))
            {
                eventAggregator.GetEvent<CoordinatorRemoved>().Publish(crd);
            }
        }

        /// <summary>
        /// True when a registered coordinator has the same ArenaID; the coordinator asks this
        /// before it registers, to pick a free ArenaID.
        /// </summary>
        public bool Contains(ViewModelCoordinatorBase crd)
        {
            return registry.Exists(c => c.ArenaID == crd.ArenaID);
        }

        public IEnumerator<ViewModelCoordinatorBase> GetEnumerator()
        {
            return registry.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return registry.GetEnumerator();
        }
    }
}
