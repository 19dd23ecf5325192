/*
 * Code-behind for the digital channel list. When no DataContext is supplied, it asks the current
 * coordinator for a DigitalChannelListViewModel. It then forwards the list box's height changes,
 * mouse moves, drag-over and drop events to that view model, each time with a fixed signature. If
 * a DataContext was already present, OwnVM stays null and every handler does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using ComponentsWPF.Device.ViewModels;
using Infrastructure;
using Infrastructure.Base;

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Interaction logic for DigitalChannelListPGView.xaml
    /// </summary>
    public partial class DigitalChannelListPGView : UserControl
    {
        /// <summary>
        /// Passed as the first argument of every view model call so the view model can tell which
        /// view is calling.
        /// </summary>
        private const int PrivateSignature = 1;

        private DigitalChannelListViewModel OwnVM;

        public DigitalChannelListPGView()
        {
            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this) && DataContext == null)
            {
                // Design time code
               
            }
            else
            { // Runtime code
                if (DataContext == null)
                {
                    DataContext = OwnVM = ViewModelBase.CurrentCoordinator.ResolveViewModel<DigitalChannelListViewModel>(this);

                   }

            }
            // OwnVM is set only when the view model was resolved above; a DataContext supplied by
            // a parent leaves it null.
            if (this.OwnVM != null)
            {
                // Hands the view model the container grid and main list box; the two remaining
                // slots are left null for this view.
                this.OwnVM.InitViewInterface(PrivateSignature, ContainerGrid1, MainListBox1,null,null);

              
            }


        }
        private void ListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only height changes trigger item-height recalculation; width-only resizes are
            // ignored.
            if (e.HeightChanged  && this.OwnVM  != null)
                this.OwnVM.OnRecalculateItemHeights(PrivateSignature, sender, e);
        }

        private void MainListBox1_PreviewMouseMove(object sender, MouseEventArgs e)
        {

            if (this.OwnVM != null)
                this.OwnVM.PreviewMouseMove(PrivateSignature, sender, e);

        }

        private void MainListBox1_DragOver(object sender, DragEventArgs e)
        {
            if (this.OwnVM != null)
                this.OwnVM.DragOver(PrivateSignature, sender, e);
        }

        private void MainListBox1_Drop(object sender, DragEventArgs e)
        {
            if (this.OwnVM != null)
                this.OwnVM.Drop(PrivateSignature, sender, e);

        }

        /// <summary>
        /// Tells the coordinator this view model's view is loaded, using the plain string "Loaded"
        /// as the notification.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.OwnVM != null && this.OwnVM.Coordinator != null)
                this.OwnVM.Coordinator.GeneralNotification(this.OwnVM, "Loaded");
        }

        /// <summary>
        /// The list never keeps a selection. Setting -1 raises SelectionChanged again, but setting
        /// -1 once more changes nothing, so the nesting stops there.
        /// </summary>
        private void MainListBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;

            // reset prev selection
            if(lb != null)
                lb.SelectedIndex = -1;
        }
    }
}
