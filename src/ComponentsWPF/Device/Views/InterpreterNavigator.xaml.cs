/*
 * Code-behind for a user control whose constructor only builds the content defined in its XAML
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Interaction logic for InterpreterNavigator.xaml
    /// </summary>
    public partial class InterpreterNavigator : UserControl
    {
        public InterpreterNavigator()
        {
            InitializeComponent();
        }
    }
}
