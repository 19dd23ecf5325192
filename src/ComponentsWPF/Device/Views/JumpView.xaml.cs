/*
 * Builds the jump view and, outside the designer, takes its view models from the shared
 * coordinator, giving the decoded-frames part its own separate context.
 */
namespace ComponentsWPF.Device.Views
{
    using System.ComponentModel;

    using ComponentsWPF.Device.ViewModels;

    using Infrastructure.Base;


    public partial class JumpView
    {
        public JumpView()
        {
            // This must run first, because it creates the DecodedFrames element that is assigned
            // below.
            InitializeComponent();
            // Same resolve-if-unset rule as the other views; the designer never touches the
            // coordinator.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                if (DataContext == null)
                {
                    DataContext = ViewModelBase.CurrentCoordinator.ResolveViewModel<JumpViewModel>(this);
                }
                // This is set even when the outer context was already supplied, so DecodedFrames
                // never inherits the JumpViewModel.
                DecodedFrames.DataContext = ViewModelBase.CurrentCoordinator.ResolveViewModel<DigitalChannelListViewModel>(this);
            }
        }
    }
}
