using System.Windows;
using System.Windows.Controls;

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Interaction logic for LoggerInfoView.xaml
    /// </summary>
    public partial class LoggerInfoView : UserControl
    {
        /// <summary>
        /// Builds the visual tree from the XAML; the named elements such as Bt and LogStatus are
        /// null until this runs.
        /// </summary>
        public LoggerInfoView()
        {
            InitializeComponent();
        }
    }
}
