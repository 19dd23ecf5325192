using System.Windows;

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Interaction logic for SensorView.xaml
    /// </summary>
    public partial class SensorView : Window
    {
        /// <summary>
        /// Window with no content of its own; its markup declares only the window element.
        /// </summary>
        public SensorView()
        {
            InitializeComponent();
        }
    }
}
