/*
 * Code-behind that, outside the designer, asks the current coordinator for a
 * DigitalChannelListViewModel. It does so only when DataContext is still null after
 * InitializeComponent, so a context set in the XAML is kept.
 */
namespace ComponentsWPF.Device.Views
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    using ComponentsWPF.Device.ViewModels;

    using Infrastructure.Base;


    public partial class DigitalCursorValues2View
    {
        public DigitalCursorValues2View()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                if (DataContext == null)
                {
                    DataContext = ViewModelBase.CurrentCoordinator.ResolveViewModel<DigitalChannelListViewModel>(this);
                }
            }
        }
    }
}
