/*
 * A Slider whose automatic value tooltip shows a fixed DragHint text instead of the current value
 * while the thumb is dragged. It reaches the tooltip that the base Slider keeps in a private field
 * through reflection and caches it once found. Each drag override lets the base class run first
 * and then overwrites the tooltip content with DragHint.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ComponentsWPF.Controls
{
    public class HintedSlider : Slider
    {
        public string DragHint
        {
            get { return (string)GetValue(DragHintProperty); }
            set { SetValue(DragHintProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string, so an unset hint leaves the tooltip blank during a drag.
        /// </summary>
        public static readonly DependencyProperty DragHintProperty =
            DependencyProperty.Register(
                "DragHint",
                typeof(string),
                typeof(HintedSlider),
                new PropertyMetadata(""));

        private ToolTip
            _autoToolTip;

        public ToolTip AutoToolTip
        {
            get
            {
                // While the base field is still null, the lookup repeats on every access, so the
                // cache fills on the first access after the base creates its tooltip.
                if (_autoToolTip == null)
                {
                    FieldInfo
                        fiAutoToolTip = typeof(Slider).GetField("_autoToolTip", BindingFlags.Instance | BindingFlags.NonPublic);
                    _autoToolTip = fiAutoToolTip.GetValue(this) as ToolTip;
                }
                return _autoToolTip;
            }
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            // The base call runs first, so the content set below replaces whatever the base just
            // placed in the tooltip.
            base.OnThumbDragStarted(e);
            if (AutoToolTip != null)
                AutoToolTip.Content = DragHint;
        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);
            if (AutoToolTip != null)
                AutoToolTip.Content = DragHint;
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
            if (AutoToolTip != null)
                AutoToolTip.Content = DragHint;
        }
    }
}
