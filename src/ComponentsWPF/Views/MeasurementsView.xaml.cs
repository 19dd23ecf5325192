/*
 * Resolves a MeasurementsViewModel from the current coordinator as soon as the view is
 * constructed, skipping the designer and any DataContext already set in XAML; the assigned value
 * is local, so it overrides any inherited one.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Infrastructure.Base;
using ComponentsWPF.ViewModels;

namespace ComponentsWPF.Views
{
    /// <summary>
    /// Interaction logic for MeasurementsView.xaml
    /// </summary>
    public partial class MeasurementsView : UserControl
    {
        public MeasurementsView()
        {
            InitializeComponent();
            if(!DesignerProperties.GetIsInDesignMode(this) && DataContext==null)
                DataContext = ViewModelBase.CurrentCoordinator.
                    ResolveViewModel<MeasurementsViewModel>(this);
        }
    }
}
