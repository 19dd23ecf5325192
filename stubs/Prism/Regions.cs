// Stand-in for Prism 4 (Microsoft.Practices.Prism.Regions: region manager, regions, the RegionName attached property), written from this program's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using CommonServiceLocator;

[assembly: XmlnsDefinition("http://www.codeplex.com/prism", "Microsoft.Practices.Prism.Regions")]

namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegion
    {
        void Add(object view);
        void Remove(object view);
    }

    public interface IRegionCollection
    {
        /// <summary>Throws KeyNotFoundException when no region of that name exists.</summary>
        IRegion this[string regionName] { get; }
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        /// <summary>Shows a view of the given type (made by the service locator) in the named region, now or when the region appears.</summary>
        void RegisterViewWithRegion(string regionName, Type viewType);

        /// <summary>Activates the view in the region whose type has the name source, and reports whether there was one.</summary>
        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);
    }

    /// <summary>
    /// This stub's NavigationResult carries only the result, whereas Prism's constructor also takes
    /// the request's NavigationContext and exposes it.
    /// </summary>
    public class NavigationResult
    {
        public NavigationResult(bool? result)
        {
            Result = result;
        }

        public bool? Result { get; private set; }
    }

    /// <summary>
    /// A named set of views shown by a ContentControl, one at a time: adding a view shows it only
    /// when none is shown, and removing the shown view leaves the control empty.
    /// </summary>
    internal class Region : IRegion
    {
        private readonly List<object> views = new List<object>();
        private readonly ContentControl host;

        public Region(string name, ContentControl host)
        {
            Name = name;
            this.host = host;
        }

        public string Name { get; private set; }

        public IEnumerable<object> Views
        {
            get { return views; }
        }

        public void Add(object view)
        {
            if (view == null) throw new ArgumentNullException("view");
            if (views.Contains(view)) throw new InvalidOperationException("The view is already in region '" + Name + "'.");
            views.Add(view);
            if (host.Content == null) Activate(view);
        }

        public void Remove(object view)
        {
            if (!views.Remove(view)) throw new ArgumentException("The view is not in region '" + Name + "'.", "view");
            if (host.Content == view) host.Content = null;
        }

        public void Activate(object view)
        {
            if (!views.Contains(view)) throw new ArgumentException("The view is not in region '" + Name + "'.", "view");
            host.Content = view;
        }
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionNameChanged));

        private readonly RegionCollection regions;
        private readonly Dictionary<string, List<Type>> registeredViews = new Dictionary<string, List<Type>>();

        public RegionManager()
        {
            regions = new RegionCollection(this);
        }

        public IRegionCollection Regions
        {
            get { return regions; }
        }

        public void RegisterViewWithRegion(string regionName, Type viewType)
        {
            List<Type> types;
            if (!registeredViews.TryGetValue(regionName, out types)) registeredViews[regionName] = types = new List<Type>();
            types.Add(viewType);
            Region region;
            if (regions.TryGet(regionName, out region)) region.Add(CreateView(viewType));
        }

        /// <summary>
        /// Only views already in the region are matched, by each view's short type name against
        /// source, and the result is false when none matches. Prism would instead create a view of
        /// that name through the container, add it and navigate to it.
        /// </summary>
        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback)
        {
            Region region;
            object view = null;
            if (regions.TryGet(regionName, out region))
            {
                view = region.Views.FirstOrDefault(v => v.GetType().Name == source);
                if (view != null) region.Activate(view);
            }
            navigationCallback(new NavigationResult(view != null));
        }

        /// <summary>Fills a new region with the views registered for its name.</summary>
        private void OnRegionAdded(Region region)
        {
            List<Type> types;
            if (registeredViews.TryGetValue(region.Name, out types))
                foreach (Type type in types.ToList()) region.Add(CreateView(type));
        }

        private static object CreateView(Type viewType)
        {
            return ServiceLocator.Current.GetInstance(viewType);
        }

        public static string GetRegionName(DependencyObject element)
        {
            return (string)element.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject element, string value)
        {
            element.SetValue(RegionNameProperty, value);
        }

        /// <summary>Makes the ContentControl the named region of the region manager the service locator gives.</summary>
        private static void OnRegionNameChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            string name = e.NewValue as string;
            if (string.IsNullOrEmpty(name)) return;
            var contentControl = element as ContentControl;
            // Only ContentControl hosts become regions in this stub, and each one is registered as
            // soon as its name is set. Prism also adapts ItemsControl and Selector hosts through
            // its region adapters.
            if (contentControl == null)
                throw new InvalidOperationException("Region '" + name + "' is set on a " + element.GetType().Name +
                                                    "; a region must be a ContentControl.");
            // The manager always comes from the service locator here, whereas Prism first looks
            // for a region manager attached to the element or to one of its ancestors.
            var manager = (RegionManager)ServiceLocator.Current.GetInstance<IRegionManager>();
            manager.regions.Add(new Region(name, contentControl));
        }

        private sealed class RegionCollection : IRegionCollection
        {
            private readonly RegionManager owner;
            private readonly Dictionary<string, Region> byName = new Dictionary<string, Region>();

            public RegionCollection(RegionManager owner)
            {
                this.owner = owner;
            }

            public IRegion this[string regionName]
            {
                get
                {
                    Region region;
                    if (!TryGet(regionName, out region))
                        throw new KeyNotFoundException("The region manager does not contain the " + regionName + " region.");
                    return region;
                }
            }

            public bool TryGet(string regionName, out Region region)
            {
                region = null;
                return regionName != null && byName.TryGetValue(regionName, out region);
            }

            public void Add(Region region)
            {
                if (byName.ContainsKey(region.Name))
                    throw new InvalidOperationException("Region '" + region.Name + "' is already registered with the region manager.");
                byName.Add(region.Name, region);
                owner.OnRegionAdded(region);
            }
        }
    }
}
