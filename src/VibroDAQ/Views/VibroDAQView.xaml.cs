/*
 * Code-behind that, when XAML leaves no DataContext, asks the current coordinator to resolve a
 * VibroDAQViewModel for this view.
 */
using System.Windows;
using System.Windows.Controls;
using Infrastructure.Base;
using VibroDAQ.ViewModels;
using Microsoft.Practices.Prism.ViewModel;

namespace VibroDAQ.Views
{
    public partial class VibroDAQView : UserControl
    {
        public VibroDAQView()
        {
            InitializeComponent();
            if ( DataContext == null )
                DataContext = ViewModelBase.CurrentCoordinator.ResolveViewModel<VibroDAQViewModel>( this );
        }
    }
}
