using System.Windows;

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Interaction logic for InterpreterSpiView.xaml
    /// </summary>
    public partial class InterpreterSpiView : Window
    {
        public InterpreterSpiView()
        {
            // Loads the XAML; interpreterGeneralSettingsView stays null until this call runs.
            InitializeComponent();
        }
    }
}
