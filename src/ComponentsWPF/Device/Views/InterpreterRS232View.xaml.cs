/*
 * Code-behind for a WPF window whose content is defined in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Interaction logic for InterpreterRS232View.xaml
    /// </summary>
    public partial class InterpreterRS232View : Window
    {
        public InterpreterRS232View()
        {
            // Named elements from the markup stay null until this call has run.
            InitializeComponent();
        }
    }
}
