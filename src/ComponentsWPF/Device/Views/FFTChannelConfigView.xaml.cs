namespace ComponentsWPF.Device.Views
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    using ComponentsWPF.Device.ViewModels;

    using Infrastructure.Base;

    /// <summary>
    /// Settings and trigger level of one analog channel ("A" or "B") for the FFT workspace.
    /// </summary>
    public partial class FFTChannelConfigView : UserControl
    {
        private ViewModelCoordinatorBase coordinator;

        public static readonly DependencyProperty SignatureProperty =
                DependencyProperty.Register("Signature", typeof(string), typeof(FFTChannelConfigView), new UIPropertyMetadata(""));

        public string Signature
        {
            get { return (string)GetValue(SignatureProperty); }
            set { SetValue(SignatureProperty, value); }
        }

        public FFTChannelConfigView()
        {
            InitializeComponent();
            coordinator = ViewModelBase.CurrentCoordinator;
            DataContext = null;
        }

        /// <summary>
        /// Resolved on Loaded, when Signature has been set from the markup.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this) && DataContext == null)
                DataContext = coordinator.ResolveViewModel<FFTChannelConfigViewModel>(this, h => h.Signature == Signature);
        }
    }
}
