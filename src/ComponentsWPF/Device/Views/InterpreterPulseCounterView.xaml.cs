/*
 * A window whose content and layout come entirely from its markup, which the constructor loads.
 */
using System.Windows;

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Interaction logic for InterpreterPulseCounterView.xaml
    /// </summary>
    public partial class InterpreterPulseCounterView : Window
    {
        public InterpreterPulseCounterView()
        {
            InitializeComponent();
        }
    }
}
