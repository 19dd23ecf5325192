// Stand-in for Prism 4 (root namespace: IActiveAware), written from this program's callers.
using System;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace Microsoft.Practices.Prism
{
    public interface IActiveAware
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }

    /// <summary>
    /// Finds the WPF application's dispatcher without making any public type depend on
    /// PresentationFramework, so commands and events still load where WPF is absent (Mono).
    /// </summary>
    internal static class UiDispatcher
    {
        private static bool wpfMissing;

        /// <summary>Application.Current's dispatcher, or null when there is no WPF application.</summary>
        public static Dispatcher Application
        {
            get
            {
                if (wpfMissing) return null;
                try { return FromApplication(); }
                catch (Exception) { wpfMissing = true; return null; }
            }
        }

        /// <summary>The application's dispatcher if there is one, else the calling thread's.</summary>
        public static Dispatcher Capture()
        {
            return Application ?? Dispatcher.CurrentDispatcher;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher FromApplication()
        {
            var app = System.Windows.Application.Current;
            return app == null ? null : app.Dispatcher;
        }
    }
}
