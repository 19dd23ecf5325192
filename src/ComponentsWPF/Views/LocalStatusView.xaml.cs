using System.ComponentModel;
using System.Windows.Controls;
using Infrastructure.Base;
using ComponentsWPF.ViewModels;

namespace ComponentsWPF.Views
{
    /// <summary>
    /// Interaction logic for LocalStatusView.xaml
    /// </summary>
    public partial class LocalStatusView : UserControl
    {
        public LocalStatusView()
        {
            InitializeComponent();
            // The device status text and the logger line come from the current coordinator's
            // status view model.
            if(!DesignerProperties.GetIsInDesignMode(this) && DataContext==null)
                DataContext = ViewModelBase.CurrentCoordinator.
                    ResolveViewModel<LocalStatusViewModel>(this);
        }
    }
}
