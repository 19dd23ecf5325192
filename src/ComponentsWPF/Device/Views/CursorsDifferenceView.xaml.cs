/*
 * Code-behind for a cursor-difference user control that picks its view model from the coordinator
 * by a signature. The coordinator is captured from ViewModelBase.CurrentCoordinator in the
 * constructor and used later in Loaded. The signature is the control's own Signature, prefixed
 * with the Signature of an enclosing AnalogCursorMeasurementsView when there is one. A button
 * click opens that button's context menu below it.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using ComponentsWPF.Device.ViewModels;
using Infrastructure;
using Infrastructure.Base;
using System.Windows.Controls;
using System.Windows;
using Nini.Config;

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Interaction logic for CursorsDifferenceView.xaml
    /// </summary>
    public partial class CursorsDifferenceView : UserControl
    {
        public string Signature { 
            get { return (string)GetValue(SignatureProperty); }
            set { SetValue(SignatureProperty, value); }
        }

        public static readonly DependencyProperty SignatureProperty = DependencyProperty.Register("Signature", typeof (string), typeof (CursorsDifferenceView), new UIPropertyMetadata(""));
        private ViewModelCoordinatorBase coordinator;

        public CursorsDifferenceView()
        {
            InitializeComponent();
            coordinator = ViewModelBase.CurrentCoordinator;
            // A local null overrides any DataContext inherited from a parent, so the null check in
            // UserControl_Loaded sees no DataContext and resolves this control's own model.
            DataContext = null;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button) sender;
            var contextMenu = b.ContextMenu;
            contextMenu.PlacementTarget = b;
            contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            contextMenu.IsOpen = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            string CalculatedSignature = Signature;
            AnalogCursorMeasurementsView accm = Helpers.FindParentByType(this, typeof(AnalogCursorMeasurementsView)) as AnalogCursorMeasurementsView;
            if (accm != null)
            {
                // With parent signature "A" and own signature "Diff", the lookup key becomes
                // "A_Diff".
                CalculatedSignature = string.Format("{0}_{1}", accm.Signature, CalculatedSignature);
            }

            // The view model is resolved only when the control is outside the designer and no
            // DataContext has been set, so reloading the control keeps the model it already has.
            if ((!DesignerProperties.GetIsInDesignMode(this)) && (DataContext == null)) DataContext = coordinator.ResolveViewModel<CursorsDifferenceViewModel>(this, (CursorsDifferenceViewModel h) => h.Signature == 
                CalculatedSignature);
        }

    }
}
