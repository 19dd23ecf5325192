/*
 * Code-behind for a WPF user control that exposes a Signature dependency property and captures the
 * current view-model coordinator when it is constructed. On Loaded, it asks that coordinator for
 * the BalanceSignalParametersViewModel whose Signature matches this control's, unless in design
 * mode or a DataContext is already set. It then resyncs BalanceCircle with the same signature.
 */
using System.ComponentModel;
using System.Windows;
using ComponentsWPF.Device.ViewModels;
using Infrastructure.Base;

namespace ComponentsWPF.Device.Views
{
	public partial class BalanceSignalParametersView
	{
		#region Fields

		public static readonly DependencyProperty SignatureProperty = DependencyProperty.Register("Signature", typeof(string), typeof(BalanceSignalParametersView), new UIPropertyMetadata(""));
        ViewModelCoordinatorBase coordinator;

		#endregion

		#region Properties

		public string Signature
		{
			get { return (string)GetValue(SignatureProperty); }
			set { SetValue(SignatureProperty, value); }
		}

		#endregion

		#region Constructors

		public BalanceSignalParametersView()
		{
			InitializeComponent();
            coordinator = ViewModelBase.CurrentCoordinator;
            DataContext = null;
		}

		#endregion

		#region Instance Methods

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Any DataContext set after construction is kept. In the designer no view model is
			// resolved, but BalanceCircle still resyncs below.
			if (!DesignerProperties.GetIsInDesignMode(this) && DataContext == null)
			{
				DataContext = coordinator.ResolveViewModel<BalanceSignalParametersViewModel>(
					this, h => h.Signature == Signature);
			}

			BalanceCircle.ResyncWithParent(Signature);
		}

		#endregion
	}
}
