using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using ComponentsWPF.Device.ViewModels;
using Infrastructure.Base;

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// The channel list beside the digital graph of the signal view (instance 0 of the shared
    /// list view model); its rows set the height of the digital lanes.
    /// </summary>
    public partial class DigitalChannelListView : UserControl
    {
        /// <summary>
        /// The signal view's instance number, as SignalViewModel asks for it.
        /// </summary>
        private const int PrivateSignature = 0;

        private DigitalChannelListViewModel OwnVM;

        public DigitalChannelListView()
        {
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this) && DataContext == null)
            {
                // Resolved in the constructor, so CurrentCoordinator must be set while this view
                // is being created.
                DataContext = OwnVM = ViewModelBase.CurrentCoordinator.ResolveViewModel<DigitalChannelListViewModel>(this);
            }
            if (OwnVM != null)
                OwnVM.InitViewInterface(PrivateSignature, ContainerGrid1, MainListBox1, null, null);
        }

        private void ListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged && OwnVM != null)
                OwnVM.OnRecalculateItemHeights(PrivateSignature, sender, e);
        }

        /// <summary>
        /// The list scrolls by items, so the vertical offset is the index of the first visible
        /// row; the digital graph draws its lanes from that row on.
        /// </summary>
        private void MainListBox1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (OwnVM != null && e.VerticalChange != 0)
                OwnVM.FirstVItem = OwnVM.GetActiveDigitalChannelViewModel((int)e.VerticalOffset);
        }

        private void MainListBox1_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (OwnVM != null)
                OwnVM.PreviewMouseMove(PrivateSignature, sender, e);
        }

        private void MainListBox1_DragOver(object sender, DragEventArgs e)
        {
            if (OwnVM != null)
                OwnVM.DragOver(PrivateSignature, sender, e);
        }

        private void MainListBox1_Drop(object sender, DragEventArgs e)
        {
            if (OwnVM != null)
                OwnVM.Drop(PrivateSignature, sender, e);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (OwnVM != null && OwnVM.Coordinator != null)
                OwnVM.Coordinator.GeneralNotification(OwnVM, "Loaded");
        }

        private void MainListBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb != null)
                lb.SelectedIndex = -1;
        }
    }
}
