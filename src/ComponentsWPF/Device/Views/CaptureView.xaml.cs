/*
 * Code-behind for the capture view: after loading its XAML it asks
 * ViewModelBase.CurrentCoordinator to resolve a CaptureViewModel for this view and makes it the
 * DataContext, unless running in the designer or a context is already set.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Infrastructure.Calculations;
using Infrastructure.Base;
using ComponentsWPF.Device.ViewModels;

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Логика взаимодействия для CaptureView.xaml
    /// </summary>
    public partial class CaptureView
    {
        public CaptureView()
        {
            this.InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this) == false &&
                    this.DataContext == null)
            {
                this.DataContext = ViewModelBase.CurrentCoordinator
                                    .ResolveViewModel<CaptureViewModel>(this);
            }
        }
    }
}
