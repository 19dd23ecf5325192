/*
 * Outside the designer, resolves a DigitalChannelListViewModel from the current coordinator as the
 * DataContext. It does so only if the XAML left DataContext null.
 */
namespace ComponentsWPF.Device.Views
{
    using System.ComponentModel;

    using ComponentsWPF.Device.ViewModels;

    using Infrastructure.Base;


    public partial class DigitalCursorValuesPGView
    {
        public DigitalCursorValuesPGView()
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
