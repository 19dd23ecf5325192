/*
 * Code-behind for a window with source and target channel lists: it forwards drag-and-drop and
 * mouse-move events from both lists to the view model found in DataContext. Handlers do nothing
 * while DataContext is not an InterpreterBusViewModel. Selection changes are applied to the view
 * model's collections as deltas, so those collections match the lists only if they started out
 * matching.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ComponentsWPF.Device.ViewModels;

namespace ComponentsWPF.Device.Views
{
	/// <summary>
	/// Логика взаимодействия для InterpreterBusView.xaml
	/// </summary>
	public partial class InterpreterBusView : Window
	{
	    private InterpreterBusViewModel OwnVM
		{
			// The "as" cast yields null when DataContext is unset or of another type, which is why
			// every handler checks for null.
			get { return (this).DataContext as InterpreterBusViewModel; }
		}

		public InterpreterBusView()
		{
			// инициализация длжна быть вставлена в конец выполнения КОНСТРУКТОРА !
			InitializeComponent();
		}

		private void SourceChannels_Drop(object sender, DragEventArgs e)
		{
			if (OwnVM != null)
				OwnVM.Drop(sender, e);
		}

		/// <summary>
		/// Both lists call the same view model method and differ only in the sender passed on.
		/// </summary>
		private void TargetChannels_Drop(object sender, DragEventArgs e)
		{
			if (OwnVM != null)
				OwnVM.Drop(sender, e);
		}

		private void SourceChannels_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (OwnVM != null)
				OwnVM.PreviewMouseMove(sender, e);
		}

		private void TargetChannels_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (OwnVM != null)
				OwnVM.PreviewMouseMove(sender, e);
		}

		/// <summary>
		/// The selections are copied into the view model, whose buttons follow them.
		/// </summary>
		private void SourceChannels_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (OwnVM != null)
				SyncSelection(OwnVM.SelectedSourceChannels, e);
		}

		private void TargetChannels_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (OwnVM != null)
				SyncSelection(OwnVM.SelectedTargetChannels, e);
		}

		/// <summary>
		/// Removals are applied before additions; removing an absent item leaves the collection
		/// unchanged. For example, switching from A to B gives RemovedItems {A} and AddedItems {B},
		/// turning [A] into [B].
		/// </summary>
		internal static void SyncSelection(ObservableCollection<DigitalChannelViewModel> selected, SelectionChangedEventArgs e)
		{
			foreach (DigitalChannelViewModel item in e.RemovedItems)
				selected.Remove(item);
			foreach (DigitalChannelViewModel item in e.AddedItems)
				selected.Add(item);
		}
	}
}
