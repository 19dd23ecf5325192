using System.Windows;

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Interaction logic for SensorView.xaml
    /// </summary>
    public partial class SensorView : Window
    {
        /// <summary>
        /// The sensor fields and the OK/Cancel buttons are in its markup.
        /// </summary>
        public SensorView()
        {
            InitializeComponent();
        }
    }
}
