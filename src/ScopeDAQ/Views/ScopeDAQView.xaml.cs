/*
 * Code-behind for the scope view: after loading its markup, it gets its view model from the
 * current coordinator unless a DataContext is already set.
 */
namespace ScopeDAQ.Views
{
    using System.Windows.Controls;
    using ScopeDAQ.ViewModels;
    using Infrastructure.Base;

    public partial class ScopeDAQView : UserControl
    {
        public ScopeDAQView()
        {
            InitializeComponent();
            if (DataContext == null)
            {
                DataContext = ViewModelBase.CurrentCoordinator.ResolveViewModel<ScopeDAQViewModel>(this);
            }
        }
    }
}
