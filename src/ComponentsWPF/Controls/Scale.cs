/*
 * Provides an attached Angle property for WPF elements. Setting it on a FrameworkElement replaces
 * that element's RenderTransform with a RotateTransform of that many degrees about the element's
 * center, while other DependencyObjects only store the value.
 */
using System.Windows;
using System.Windows.Media;

namespace ComponentsWPF.Controls
{
    public static class Scale
    {
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.RegisterAttached(
                "Angle",
                typeof(double),
                typeof(Scale),
                new PropertyMetadata(
                    new PropertyChangedCallback(
                        OnAnglePropertyChanged)));


        public static double GetAngle(
            DependencyObject obj)
        {
            return (double)obj.GetValue(AngleProperty);
        }


        public static void SetAngle(
            DependencyObject obj,
            double angle)
        {
            obj.SetValue(AngleProperty, angle);
        }

        private static void OnAnglePropertyChanged(
            object sender,
            DependencyPropertyChangedEventArgs Args)
        {
            FrameworkElement el =
                sender as FrameworkElement;
            double angle = (double) Args.NewValue;

            if (el != null)
            {
                // The origin is relative to the element's size, so (0.5, 0.5) is its center at any
                // dimensions. The whole RenderTransform is replaced, which discards any transform
                // set on the element before.
                el.RenderTransformOrigin =
                    new Point(0.5, 0.5);
                el.RenderTransform =
                    new RotateTransform
                    {
                        Angle = angle
                    };
            }
        }
    }
}
