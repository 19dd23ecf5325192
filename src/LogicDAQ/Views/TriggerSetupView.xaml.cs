/*
 * A code-behind view that resolves its trigger setup view model from the current coordinator, but
 * only outside the designer and only when no DataContext is set.
 */
using System.Windows.Controls;
using System.ComponentModel;
using LogicDAQ.ViewModels;
using System.Windows.Input;


namespace LogicDAQ.Views
{
    /// <summary>
    /// Interaction logic for TriggerSetupView.xaml
    /// </summary>
    public partial class TriggerSetupView : UserControl
    {
        #region [ ctor - public ]

        public TriggerSetupView()
        {
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this) && this.DataContext == null)
            {
                this.DataContext = Infrastructure.Base.ViewModelBase.CurrentCoordinator.ResolveViewModel<TriggerSetupViewModel>(this);
            }

        }


        #endregion


        /// <summary>
        /// Double-clicking a trigger slider resets its value to 0. Senders that are not sliders are
        /// ignored.
        /// </summary>
        void TriggerSlider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Slider slider = sender as Slider;

            if (slider != null)
                slider.Value = 0;
        }
    }
}
