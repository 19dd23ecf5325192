/*
 * Code-behind for a WPF window whose constructor only loads its XAML-defined layout.
 */
#region

using System.Windows;

#endregion

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Interaction logic for InterpreterCanBusView.xaml
    /// </summary>
    public partial class InterpreterCanBusView : Window
    {

        public InterpreterCanBusView()
        {
            // Builds the XAML elements; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
