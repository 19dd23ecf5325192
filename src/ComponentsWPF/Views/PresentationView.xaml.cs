/*
 * Right after InitializeComponent, the control resolves a PresentationViewModel from the current
 * coordinator, but only at run time and only if no DataContext is already set.
 */
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using ComponentsWPF.ViewModels;
using Infrastructure.Base;

namespace ComponentsWPF.Views
{
    /// <summary>
    /// Interaction logic for PresentationView.xaml
    /// </summary>
    public partial class PresentationView : UserControl
    {
        public PresentationView()
        {
            InitializeComponent();

            // At construction the control is not yet in a tree, so this check only sees a
            // DataContext set by its own XAML.
            if (!DesignerProperties.GetIsInDesignMode(this) && DataContext == null)
            {
                DataContext = ViewModelBase.CurrentCoordinator.ResolveViewModel<ViewModels.PresentationViewModel>(this);
            }
        }

    }
}
