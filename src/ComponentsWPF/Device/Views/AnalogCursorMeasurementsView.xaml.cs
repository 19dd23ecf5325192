/*
 * A WPF user control that, once loaded outside the designer, gets its view model from the
 * coordinator captured at construction, picking the AnalogCursorMeasurementsViewModel whose
 * Signature equals the control's own Signature property.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Infrastructure.Base;
using ComponentsWPF.Device.ViewModels;


namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Interaction logic for AnalogCursorMeasurementsView.xaml
    /// </summary>
    public partial class AnalogCursorMeasurementsView : UserControl
    {
        public string Signature
        {
            get
            {
                return (string)GetValue(SignatureProperty);
            }
            set
            {
                SetValue(SignatureProperty, value);
            }
        }

        public static readonly DependencyProperty SignatureProperty = DependencyProperty.Register("Signature", typeof(string), typeof(AnalogCursorMeasurementsView), new UIPropertyMetadata(""));

        ViewModelCoordinatorBase coordinator;

        public AnalogCursorMeasurementsView()
        {
            InitializeComponent();
            // The static CurrentCoordinator is read here, so it must already be set when the
            // control is created.
            coordinator = ViewModelBase.CurrentCoordinator;
            // A local null value blocks any inherited DataContext, so the Loaded handler resolves
            // its own view model.
            this.DataContext = null;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                if (this.DataContext == null)
                {
                    // Signature is only read here, so it must be set before the control loads.
                    this.DataContext = coordinator.ResolveViewModel<AnalogCursorMeasurementsViewModel>(this, h => h.Signature == Signature);
                }
            }
        }
    }
}
