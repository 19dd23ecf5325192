/*
 * Code-behind for a user control whose only work is loading its XAML-defined layout; it holds no
 * logic of its own.
 */
namespace ComponentsWPF.Device.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for InterpreterGeneralSettingsView.xaml
    /// </summary>
    public partial class InterpreterGeneralSettingsView : UserControl
    {
        public InterpreterGeneralSettingsView()
        {
            this.InitializeComponent();
        }
    }
}
