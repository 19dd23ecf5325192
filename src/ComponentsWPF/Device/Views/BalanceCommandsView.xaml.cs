/*
 * A user control takes a Signature string and, once it is loaded at run time, asks a coordinator
 * for the BalanceCommandsViewModel whose Signature matches it. That coordinator is captured when
 * the control is constructed.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ComponentsWPF.Device.ViewModels;
using Infrastructure.Base;

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Interaction logic for BalanceCommandsView.xaml
    /// </summary>
    public partial class BalanceCommandsView : UserControl
    {
        #region Signature

        public static readonly DependencyProperty SignatureProperty =
            DependencyProperty.Register("Signature", typeof (string), typeof (BalanceCommandsView),
                                        new UIPropertyMetadata(""));

        public string Signature
        {
            get { return (string) GetValue(SignatureProperty); }
            set { SetValue(SignatureProperty, value); }
        }

        #endregion

        private ViewModelCoordinatorBase coordinator;

        public BalanceCommandsView()
        {
            InitializeComponent();
            // The coordinator is captured here, so a later change to CurrentCoordinator does not
            // affect this view.
            coordinator = ViewModelBase.CurrentCoordinator;
            // A local null overrides any inherited DataContext. As a result, Loaded resolves a
            // view model unless one is assigned explicitly before then.
            DataContext = null;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Resolution waits for Loaded so that a Signature set in XAML is already applied. It
            // is skipped in the designer.
            if (!DesignerProperties.GetIsInDesignMode(this) && DataContext == null)
            {
                DataContext =
                    coordinator.ResolveViewModel<BalanceCommandsViewModel>(
                        this, h => h.Signature == Signature);
            }
        }
    }
}
