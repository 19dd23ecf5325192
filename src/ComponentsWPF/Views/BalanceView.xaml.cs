/*
 * Code-behind that, outside the designer and only if markup set no DataContext, asks the current
 * view-model coordinator for a BalanceViewModel for this view and uses it as the DataContext.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ComponentsWPF.ViewModels;
using Infrastructure;
using Infrastructure.Base;

namespace ComponentsWPF.Views
{
    /// <summary>
    /// Interaction logic for BalanceView.xaml
    /// </summary>
    public partial class BalanceView : UserControl
    {
        public BalanceView()
        {
            InitializeComponent();
            if ((!DesignerProperties.GetIsInDesignMode(this)) && (DataContext == null))
            {
                DataContext = ViewModelBase.CurrentCoordinator.ResolveViewModel<BalanceViewModel>(this);
            }
        }

    }
}
