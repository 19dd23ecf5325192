/*
 * View whose Signature dependency property picks which SignalParametersViewModel the coordinator
 * resolves. The constructor captures the coordinator and clears DataContext. Resolution waits for
 * Loaded, because Signature set by XAML attributes or bindings is only available after
 * construction. Once a DataContext is present, later Loaded events do not resolve again.
 */
namespace ComponentsWPF.Device.Views
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    using ComponentsWPF.Device.ViewModels;

    using Infrastructure.Base;


    public partial class SignalParametersView
    {
        #region Private storage fields

        /// <summary>
        /// Taken from ViewModelBase.CurrentCoordinator at construction, so the view keeps using
        /// that coordinator even if the current one changes before Loaded.
        /// </summary>
        private ViewModelCoordinatorBase coordinator;

        #endregion


        #region Binding properties

        public static readonly DependencyProperty SignatureProperty =
                DependencyProperty.Register
                (
                    "Signature",
                    typeof(string),
                    typeof(SignalParametersView),
                    new UIPropertyMetadata(""));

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

        #endregion


        #region Constructors

        public SignalParametersView()
        {
            InitializeComponent();
            this.coordinator = ViewModelBase.CurrentCoordinator;
            // Discards any DataContext set by InitializeComponent, so the Loaded handler performs
            // the Signature-based lookup.
            this.DataContext = null;
        }

        #endregion


        #region Event handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                if (DataContext == null)
                {
                    // The filter selects the view model whose Signature equals this view's
                    // Signature at the moment of loading.
                    DataContext = coordinator.ResolveViewModel<SignalParametersViewModel>(this, h => h.Signature == Signature);
                }
            }
        }

        #endregion
    }
}
