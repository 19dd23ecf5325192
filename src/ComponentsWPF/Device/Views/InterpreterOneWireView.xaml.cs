using System.Windows;
using System.Windows.Controls;

namespace ComponentsWPF.Device.Views
{
    public partial class InterpreterOneWireView : Window
    {
        /// <summary>
        /// Only hosts the general settings panel, which InitializeComponent creates.
        /// </summary>
        public InterpreterOneWireView()
        {
            InitializeComponent();
        }
    }
}
