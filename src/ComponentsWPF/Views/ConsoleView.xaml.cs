/*
 * Code-behind for a console view that takes its ConsoleViewModel from the current coordinator at
 * construction, outside the designer and only when no DataContext is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Resources;
using ComponentsWPF.ViewModels;
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Events;

namespace ComponentsWPF.Views
{
    public partial class ConsoleView : UserControl
    {
        public ConsoleView()
        {
            InitializeComponent();
            if ((!DesignerProperties.GetIsInDesignMode(this)) && (DataContext == null))
            {
                DataContext = ViewModelBase.CurrentCoordinator.ResolveViewModel<ConsoleViewModel>(this);
            }
        }

        /// <summary>
        /// Scrolling after every text change keeps the newest appended output in view.
        /// </summary>
        private void ConsoleBody_TextChanged(object sender, TextChangedEventArgs e)
        {
            ConsoleBody.ScrollToEnd();
        }

    }
}
