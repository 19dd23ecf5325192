/*
 * Code-behind for the main device view; without a XAML DataContext, it resolves its view model
 * from the current coordinator.
 */
using System.Windows.Controls;

using Infrastructure.Base;
using ScopeLogicDAQ.ViewModels;
namespace ScopeLogicDAQ.Views
{
	public partial class ScopeLogicDAQView : UserControl {
		public ScopeLogicDAQView() {
			InitializeComponent();
			if (DataContext == null)
				DataContext = ViewModelBase.CurrentCoordinator.ResolveViewModel<ScopeLogicDAQViewModel>(this);
		}
	}
}
