/*
 * Code-behind for the trigger setup view: it gets its view model through the current coordinator,
 * and a double-click puts a trigger slider back to zero.
 */
namespace ScopeDAQ.Views
{
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.ComponentModel;
    using ScopeDAQ.ViewModels;
    using Infrastructure;
    using Infrastructure.Base;

    /// <summary>
    /// Interaction logic for TriggerSetupView.xaml
    /// </summary>
    public partial class TriggerSetupView : UserControl
    {
        public TriggerSetupView()
        {
            InitializeComponent();            
            // The design-mode check keeps the designer from calling the coordinator, and a
            // DataContext already set in markup is kept.
            if (!DesignerProperties.GetIsInDesignMode(this) && DataContext == null)
            {
                DataContext = ViewModelBase.CurrentCoordinator.ResolveViewModel<TriggerSetupViewModel>(this);
            }
        }

        // mouse double-click resets slider to zero
        private void TriggerSlider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Senders that are not a Slider are ignored.
            Slider currSlider = sender as Slider;
            if (currSlider != null)
            {
                currSlider.Value = 0;
            }
        }
    }
}
