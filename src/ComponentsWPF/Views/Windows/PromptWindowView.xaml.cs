using System;
using System.Windows;
using System.Windows.Controls;

namespace ComponentsWPF.Views.Windows
{
    public partial class PromptWindowView : Window
    {
        public PromptWindowView()
        {
            InitializeComponent();
        }

        public string ResponseText
        {
            get { return ResponseTextBox.Text;  }
            set { ResponseTextBox.Text = value; }
        }

        public string PromptText
        {
            get { return this.Title; }
            set { this.Title = value; }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            this.DialogResult = true;
        }

        /// <summary>
        /// Returns the typed text only when OK closed the dialog; Cancel, the close box or Escape
        /// all return an empty string, so an empty reply cannot be told apart from a cancel.
        /// </summary>
        public static string ShowPrompt(string prompt, String initText = null)
        {
            PromptWindowView win = new PromptWindowView
            {
                PromptText = prompt,
                ResponseText = initText
            };
            // Owner must be set before ShowDialog so CenterOwner can place the dialog over the
            // main window.
            win.Owner = Application.Current.MainWindow;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? ret = win.ShowDialog();
            if (ret.HasValue && ret.Value)
            {
                return win.ResponseText;
            }
            return "";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
