// Stand-in for Prism 4 (Microsoft.Practices.Prism.Regions: region manager, regions, the RegionName attached property), written from this program's callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using CommonServiceLocator;

[assembly: XmlnsDefinition("http://www.codeplex.com/prism", "Microsoft.Practices.Prism.Regions")]

namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegion
    {
        string Name { get; }
        ReadOnlyObservableCollection<object> Views { get; }
        ReadOnlyObservableCollection<object> ActiveViews { get; }
        void Add(object view);
        void Remove(object view);
        void Activate(object view);
    }

    public interface IRegionCollection
    {
        /// <summary>Throws KeyNotFoundException when no region of that name exists.</summary>
        IRegion this[string regionName] { get; }
        bool ContainsRegionWithName(string regionName);
        void Add(IRegion region);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        /// <summary>Shows a view of the given type (made by the service locator) in the named region, now or when the region appears.</summary>
        void RegisterViewWithRegion(string regionName, Type viewType);

        /// <summary>Shows the view named by source in the region: one already there whose type has that name, else the one the service locator has under that name.</summary>
        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);
    }

    public class NavigationResult
    {
        public NavigationResult(bool? result)
        {
            Result = result;
        }

        public NavigationResult(Exception error)
        {
            Result = false;
            Error = error;
        }

        public bool? Result { get; private set; }
        public Exception Error { get; private set; }
    }

    /// <summary>
    /// A named set of views. A single-active region (ContentControl, Selector) shows one view:
    /// adding to it activates the view only when none is active, and removing the active view
    /// activates the first one left. In any other region every view is active.
    /// </summary>
    public class Region : IRegion
    {
        private readonly ObservableCollection<object> views = new ObservableCollection<object>();
        private readonly ObservableCollection<object> activeViews = new ObservableCollection<object>();
        private readonly bool singleActiveView;

        public Region(string name, bool singleActiveView = false)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A region needs a name.", "name");
            Name = name;
            this.singleActiveView = singleActiveView;
            Views = new ReadOnlyObservableCollection<object>(views);
            ActiveViews = new ReadOnlyObservableCollection<object>(activeViews);
        }

        public string Name { get; private set; }
        public ReadOnlyObservableCollection<object> Views { get; private set; }
        public ReadOnlyObservableCollection<object> ActiveViews { get; private set; }

        public void Add(object view)
        {
            if (view == null) throw new ArgumentNullException("view");
            if (views.Contains(view)) throw new InvalidOperationException("The view is already in region '" + Name + "'.");
            views.Add(view);
            if (!singleActiveView || activeViews.Count == 0) Activate(view);
        }

        public void Remove(object view)
        {
            if (!views.Contains(view)) throw new ArgumentException("The view is not in region '" + Name + "'.", "view");
            activeViews.Remove(view);
            views.Remove(view);
            if (singleActiveView && activeViews.Count == 0 && views.Count > 0) Activate(views[0]);
        }

        public void Activate(object view)
        {
            if (!views.Contains(view)) throw new ArgumentException("The view is not in region '" + Name + "'.", "view");
            if (activeViews.Contains(view)) return;
            if (singleActiveView)
                foreach (object other in activeViews.ToList()) activeViews.Remove(other);
            activeViews.Add(view);
        }
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null));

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
            if (viewType == null) throw new ArgumentNullException("viewType");
            List<Type> types;
            if (!registeredViews.TryGetValue(regionName, out types)) registeredViews[regionName] = types = new List<Type>();
            types.Add(viewType);
            if (regions.ContainsRegionWithName(regionName)) regions[regionName].Add(CreateView(viewType));
        }

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback)
        {
            if (navigationCallback == null) throw new ArgumentNullException("navigationCallback");
            NavigationResult result;
            if (!regions.ContainsRegionWithName(regionName) || string.IsNullOrEmpty(source))
                result = new NavigationResult(false);
            else
            {
                try
                {
                    IRegion region = regions[regionName];
                    int query = source.IndexOf('?');
                    string target = query < 0 ? source : source.Substring(0, query);
                    object view = region.Views.FirstOrDefault(v => v.GetType().Name == target || v.GetType().FullName == target);
                    if (view == null)
                    {
                        view = ServiceLocator.Current.GetInstance<object>(target);
                        region.Add(view);
                    }
                    region.Activate(view);
                    result = new NavigationResult(true);
                }
                catch (Exception ex)
                {
                    result = new NavigationResult(ex);
                }
            }
            navigationCallback(result);
        }

        /// <summary>Fills a new region with the views registered for its name.</summary>
        private void OnRegionAdded(IRegion region)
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

        public static IRegionManager GetRegionManager(DependencyObject element)
        {
            return (IRegionManager)element.GetValue(RegionManagerProperty);
        }

        /// <summary>Gives the element and the regions declared beneath it their region manager.</summary>
        public static void SetRegionManager(DependencyObject element, IRegionManager value)
        {
            element.SetValue(RegionManagerProperty, value);
        }

        /// <summary>Creates the declared regions that were still waiting for a region manager.</summary>
        public static void UpdateRegions()
        {
            RegionCreation.UpdatePending();
        }

        private static void OnRegionNameChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.NewValue as string)) RegionCreation.Request(element);
        }

        private sealed class RegionCollection : IRegionCollection
        {
            private readonly RegionManager owner;
            private readonly Dictionary<string, IRegion> byName = new Dictionary<string, IRegion>();

            public RegionCollection(RegionManager owner)
            {
                this.owner = owner;
            }

            public IRegion this[string regionName]
            {
                get
                {
                    IRegion region;
                    if (regionName == null || !byName.TryGetValue(regionName, out region))
                        throw new KeyNotFoundException("The region manager does not contain the " + regionName + " region.");
                    return region;
                }
            }

            public bool ContainsRegionWithName(string regionName)
            {
                return regionName != null && byName.ContainsKey(regionName);
            }

            public void Add(IRegion region)
            {
                if (region == null) throw new ArgumentNullException("region");
                if (string.IsNullOrEmpty(region.Name)) throw new InvalidOperationException("A region needs a name to be added.");
                if (byName.ContainsKey(region.Name))
                    throw new InvalidOperationException("Region '" + region.Name + "' is already registered with the region manager.");
                byName.Add(region.Name, region);
                owner.OnRegionAdded(region);
            }
        }
    }

    /// <summary>
    /// Turns a control carrying RegionManager.RegionName into a region of the nearest region manager
    /// (set on it or an ancestor, else the one the service locator gives). A control that finds none
    /// yet waits until it is loaded or UpdateRegions is called.
    /// </summary>
    internal static class RegionCreation
    {
        private static readonly List<WeakReference> pending = new List<WeakReference>();
        private static readonly ConditionalWeakTable<DependencyObject, IRegion> created = new ConditionalWeakTable<DependencyObject, IRegion>();

        public static void Request(DependencyObject element)
        {
            if (TryCreate(element)) return;
            lock (pending) pending.Add(new WeakReference(element));
            var frameworkElement = element as FrameworkElement;
            if (frameworkElement != null)
            {
                RoutedEventHandler onLoaded = null;
                onLoaded = (s, e) =>
                {
                    frameworkElement.Loaded -= onLoaded;
                    UpdatePending();
                };
                frameworkElement.Loaded += onLoaded;
            }
        }

        public static void UpdatePending()
        {
            List<WeakReference> waiting;
            lock (pending) waiting = pending.ToList();
            foreach (WeakReference reference in waiting)
            {
                var element = reference.Target as DependencyObject;
                if (element == null || TryCreate(element))
                    lock (pending) pending.Remove(reference);
            }
        }

        private static bool TryCreate(DependencyObject element)
        {
            IRegion existing;
            if (created.TryGetValue(element, out existing)) return true;
            string name = RegionManager.GetRegionName(element);
            if (string.IsNullOrEmpty(name)) return true;
            IRegionManager manager = FindRegionManager(element);
            if (manager == null) return false;
            Region region = Adapt(element, name);
            manager.Regions.Add(region);
            created.Add(element, region);
            return true;
        }

        private static IRegionManager FindRegionManager(DependencyObject element)
        {
            for (DependencyObject current = element; current != null; current = Parent(current))
            {
                IRegionManager manager = RegionManager.GetRegionManager(current);
                if (manager != null) return manager;
            }
            if (!ServiceLocator.IsLocationProviderSet) return null;
            try { return ServiceLocator.Current.GetInstance<IRegionManager>(); }
            catch (ActivationException) { return null; }
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            DependencyObject parent = LogicalTreeHelper.GetParent(element);
            if (parent == null && (element is Visual || element is System.Windows.Media.Media3D.Visual3D))
                parent = VisualTreeHelper.GetParent(element);
            return parent;
        }

        /// <summary>ContentControl shows the active view; Selector lists the views and selects the active one; ItemsControl lists them all.</summary>
        private static Region Adapt(DependencyObject element, string name)
        {
            var selector = element as Selector;
            if (selector != null)
            {
                var region = new Region(name, true);
                selector.ItemsSource = region.Views;
                ((INotifyCollectionChanged)region.ActiveViews).CollectionChanged +=
                    (s, e) => selector.SelectedItem = region.ActiveViews.FirstOrDefault();
                selector.SelectionChanged += (s, e) =>
                {
                    if (e.OriginalSource != selector) return;
                    foreach (object item in e.AddedItems)
                        if (region.Views.Contains(item)) region.Activate(item);
                };
                return region;
            }
            var itemsControl = element as ItemsControl;
            if (itemsControl != null)
            {
                var region = new Region(name);
                itemsControl.ItemsSource = region.Views;
                return region;
            }
            var contentControl = element as ContentControl;
            if (contentControl != null)
            {
                var region = new Region(name, true);
                ((INotifyCollectionChanged)region.ActiveViews).CollectionChanged +=
                    (s, e) => contentControl.Content = region.ActiveViews.FirstOrDefault();
                return region;
            }
            throw new InvalidOperationException("Region '" + name + "' is set on a " + element.GetType().Name +
                                                "; regions can be a ContentControl, a Selector or an ItemsControl.");
        }
    }
}
