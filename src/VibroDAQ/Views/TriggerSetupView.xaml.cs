using System.Windows;
using System.Windows.Controls;
using ComponentsWPF.ViewModels;
using Infrastructure;
using Infrastructure.Base;
using System.Xaml;
using System.ComponentModel;
using VibroDAQ.ViewModels;


namespace VibroDAQ.Views
{
  /// <summary>
  /// Interaction logic for TriggerSetupView.xaml
  /// </summary>
  public partial class TriggerSetupView : UserControl
  {
    /// <summary>
    /// Null when the DataContext is not a VibroDAQsetupViewModel.
    /// </summary>
    VibroDAQsetupViewModel OwnVM
    {
      get { return DataContext as VibroDAQsetupViewModel; }
    }

    public TriggerSetupView()
    {
      this.InitializeComponent();
      // Outside the designer, a DataContext not set in XAML is filled with the setup view model
      // from the current coordinator.
      if (!DesignerProperties.GetIsInDesignMode(this) && (DataContext == null))
      {
        DataContext = ViewModelBase.CurrentCoordinator.ResolveViewModel<VibroDAQsetupViewModel>(this);
      }
    }

    /// <summary>
    /// The edited description of the previewed session goes to its file.
    /// </summary>
    private void SessionSelect_DescrTextBoxBlur(object sender, System.EventArgs e)
    {
      OwnVM.SaveDescrChange.Execute(OwnVM.PreviewSession);
    }
  }
}
