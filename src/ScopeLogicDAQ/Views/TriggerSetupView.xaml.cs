/*
 * Code-behind for a trigger setup control that, outside the designer and when no DataContext is
 * already set, obtains its TriggerSetupViewModel from the shared coordinator and resets a
 * double-clicked slider.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infrastructure.Base;
using ScopeLogicDAQ.ViewModels;

namespace ScopeLogicDAQ.Views
{
    /// <summary>
    /// Interaction logic for TriggerSetupView.xaml.
    /// </summary>
    public partial class TriggerSetupView : UserControl
    {
        public TriggerSetupView()
        {
            this.InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this) && DataContext == null)
                this.DataContext = ViewModelBase.CurrentCoordinator.ResolveViewModel<TriggerSetupViewModel>(this);
        }

        private void TriggerSlider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var sld = sender as Slider;

            // Senders that are not sliders are ignored; a slider is set back to zero.
            if (sld != null) sld.Value = 0;
        }
    }
}
