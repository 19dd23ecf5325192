/*
 * Forwards drag-and-drop and mouse-move events from a window's source and target channel lists to
 * its view model, and mirrors each list's selection changes into the matching view-model
 * collection through InterpreterBusView.SyncSelection. Every handler first reads the view model
 * from DataContext and does nothing when it is absent or of another type.
 */
namespace ComponentsWPF.Device.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ViewModels;

    /// <summary>
    /// Interaction logic for InterpreterStateAnalyzerView.xaml
    /// </summary>
    public partial class InterpreterStateAnalyzerView : Window
    {
        /// <summary>
        /// Re-read on each access, so a DataContext assigned after construction is picked up;
        /// yields null when the context is not this view model type.
        /// </summary>
        private InterpreterStateAnalyzerViewModel OwnVM
        {
            get { return DataContext as InterpreterStateAnalyzerViewModel; }
        }

        public InterpreterStateAnalyzerView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Source and target drops both go to the same Drop method, with sender passed on
        /// unchanged.
        /// </summary>
        private void SourceChannels_Drop(object sender, DragEventArgs e)
        {
            if (OwnVM != null)
            {
                this.OwnVM.Drop(sender, e);
            }
        }

        private void TargetChannels_Drop(object sender, DragEventArgs e)
        {
            if (OwnVM != null)
            {
                this.OwnVM.Drop(sender, e);
            }
        }

        private void SourceChannels_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (OwnVM != null)
            {
                this.OwnVM.PreviewMouseMove(sender, e);
            }
        }

        private void TargetChannels_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (OwnVM != null)
            {
                this.OwnVM.PreviewMouseMove(sender, e);
            }
        }

        /// <summary>
        /// The selections are copied into the view model, whose buttons follow them.
        /// </summary>
        private void SourceChannels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OwnVM != null)
            {
                InterpreterBusView.SyncSelection(this.OwnVM.SelectedSourceChannels, e);
            }
        }

        private void TargetChannels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OwnVM != null)
            {
                // Same sync as the source list, but into the target selection collection.
                InterpreterBusView.SyncSelection(this.OwnVM.SelectedTargetChannels, e);
            }
        }
    }
}
