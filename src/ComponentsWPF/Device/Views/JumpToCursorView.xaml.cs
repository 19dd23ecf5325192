using System.Windows;
using System.Windows.Controls;

namespace ComponentsWPF.Device.Views
{
    public partial class JumpToCursorView : UserControl
    {
        /// <summary>
        /// Holds an empty grid; InitializeComponent only loads that markup.
        /// </summary>
        public JumpToCursorView()
        {
            InitializeComponent();
        }
    }
}
