/*
 * A code-behind view that, when no DataContext is set, takes its view model from the current
 * coordinator's ResolveViewModel.
 */
using System.Windows.Controls;
using Infrastructure.Base;
using LogicDAQ.ViewModels;

namespace LogicDAQ.Views
{
    /// <summary>
    /// Interaction logic for LogicDAQView.xaml
    /// </summary>
    public partial class LogicDAQView : UserControl
    {
        #region [ ctor - public ]

        public LogicDAQView()
        {
            InitializeComponent();

            if (this.DataContext == null)
            {
              this.DataContext = ViewModelBase.CurrentCoordinator.ResolveViewModel<LogicDAQViewModel>(this);

            }

        
        }

        #endregion
    }
}
