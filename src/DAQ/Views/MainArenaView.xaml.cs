using System.Windows;
using System.Windows.Controls;

using Infrastructure.Base;
using DAQ.ViewModels;

namespace DAQ.Views
{
	/// <summary>
	/// Interaction logic for MainArenaView.xaml
	/// </summary>
	public partial class MainArenaView : UserControl
	{
		public MainArenaView()
		{
			InitializeComponent();
			if (this.DataContext == null)
			{
				// Resolved through the current coordinator, which receives the view, rather than
				// through the service locator.
				MainArenaViewModel viewModel =
					ViewModelBase.CurrentCoordinator.ResolveViewModel<MainArenaViewModel>(this);

				this.DataContext = viewModel;
			}
		}

		/// <summary>
		/// clears selection in the demo view
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DemoListBox_SelectionChanged(object sender,  SelectionChangedEventArgs e)
		{
			ListBox lb = sender as ListBox;
			if (lb != null)
			{
				// Resetting to -1 means neither list keeps a highlighted item. The second
				// SelectionChanged this causes finds -1 already and changes nothing.
				lb.SelectedIndex = -1;
			}
		}
		/// <summary>
		/// clears selection in the production list view
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ProductionListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListBox lb = sender as ListBox;
			if (lb != null)
			{
				lb.SelectedIndex = -1;
			}
		}
	}
}
