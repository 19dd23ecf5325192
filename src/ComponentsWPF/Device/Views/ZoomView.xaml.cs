/*
 * Code-behind for the zoom view. Outside the designer, and only when no DataContext is present
 * after InitializeComponent, it asks the current coordinator for a ZoomViewModel and uses it as
 * DataContext; it keeps no reference and forwards no events.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using ComponentsWPF.Device.ViewModels;
using Infrastructure;
using Infrastructure.Base;

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Interaction logic for ZoomView.xaml
    /// </summary>
    public partial class ZoomView : UserControl
    {

        public ZoomView()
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
                    DataContext = ViewModelBase.CurrentCoordinator.ResolveViewModel<ZoomViewModel>(this);
                }

            }

        }
    }
}
