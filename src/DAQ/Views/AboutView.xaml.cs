/*
 * Window code-behind that builds its layout from XAML and closes itself when its button click
 * handler runs.
 */
using System.Windows;
using System.Windows.Controls;

namespace DAQ.Views {
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : Window {
        public AboutView() {
            // InitializeComponent must run first so the controls defined in XAML exist before the
            // window is used.
            InitializeComponent();
        }

        void Button_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
