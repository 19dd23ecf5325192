using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Components
{
    /// <summary>
    /// A combo box components where a checkbox is shown next to every item. This
    /// allows to select or unselct individual pairs. This components does not know
    /// about any underlying items so it should be bound to an itemscontrol exposing
    /// the underlying data.
    /// </summary>
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_MainToggle", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_DisplayLabel", Type = typeof(TextBlock))]
    public class CustomComboControl : ContentControl
    {
        public static readonly DependencyProperty DisplayProperty;

        public string Display
        {
            get { return (string)GetValue(DisplayProperty); }
            set { SetValue(DisplayProperty, value); }
        }

        static CustomComboControl()
        {
            // Display falls back to "Click" whenever nothing sets or binds it. It is only a string
            // for the label; the control holds no items or selection of its own.
            DisplayProperty = DependencyProperty.Register("Display", typeof(string), typeof(CustomComboControl), new UIPropertyMetadata("Click"));

            // Without this override the control would render with the ContentControl style, not a
            // template keyed to this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomComboControl),
                new FrameworkPropertyMetadata(typeof(CustomComboControl)));
        }
    }
}
