using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ComponentsWPF.Device.ViewModels;
using Infrastructure;
using Infrastructure.Base;

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Position readout of one chosen cursor, in a chosen unit.
    /// </summary>
    public partial class CursorPositionView : UserControl
    {
        public string Signature
        {
            get { return (string)GetValue(SignatureProperty); }
            set { SetValue(SignatureProperty, value); }
        }

        public static readonly DependencyProperty SignatureProperty = DependencyProperty.Register("Signature", typeof(string), typeof(CursorPositionView), new UIPropertyMetadata(""));
        private ViewModelCoordinatorBase coordinator;

        public CursorPositionView()
        {
            InitializeComponent();
            // Captured now, as the view model is resolved in Loaded when the static may be cleared.
            coordinator = ViewModelBase.CurrentCoordinator;
            DataContext = null;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            var contextMenu = b.ContextMenu;
            contextMenu.PlacementTarget = b;
            contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Inside an AnalogCursorMeasurementsView the parent's signature is prepended, as for
        /// CursorsDifferenceView: "A" and "B" give "A_B".
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            string CalculatedSignature = Signature;
            AnalogCursorMeasurementsView accm = Helpers.FindParentByType(this, typeof(AnalogCursorMeasurementsView)) as AnalogCursorMeasurementsView;
            if (accm != null)
                CalculatedSignature = string.Format("{0}_{1}", accm.Signature, CalculatedSignature);

            if ((!DesignerProperties.GetIsInDesignMode(this)) && (DataContext == null))
                DataContext = coordinator.ResolveViewModel<CursorPositionViewModel>(this, (CursorPositionViewModel h) => h.Signature == CalculatedSignature);
        }
    }
}
