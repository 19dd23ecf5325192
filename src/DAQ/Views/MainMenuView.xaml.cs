/*
 * Binds to a MainMenuViewModel from the service locator only when no DataContext is set, keeping
 * one supplied by XAML or a caller.
 */
using System.Windows;
using System.Windows.Controls;

using Infrastructure.Base;
using CommonServiceLocator;
using DAQ.ViewModels;

namespace DAQ.Views
{
	public partial class MainMenuView : UserControl
	{
		public MainMenuView()
		{
			this.InitializeComponent();
			if (this.DataContext == null)
			{
				MainMenuViewModel viewModel = ServiceLocator.Current.GetInstance<MainMenuViewModel>();
				this.DataContext = viewModel;
			}
		}
	}
}
