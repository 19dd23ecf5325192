/*
 * Code-behind that builds the XAML content, then, outside the designer, resolves a
 * ProgrammersViewModel from the current coordinator as DataContext unless one is already set.
 */
using ComponentsWPF.ViewModels;
using Infrastructure.Base;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace ComponentsWPF.Views
{
  /// <summary>
  /// Логика взаимодействия для ProgrammersView.xaml
  /// </summary>
  public partial class ProgrammersView : UserControl
  {
    public ProgrammersView()
    {
      InitializeComponent();
      if (!DesignerProperties.GetIsInDesignMode(this) && this.DataContext == null)
        this.DataContext = ViewModelBase.CurrentCoordinator.ResolveViewModel<ProgrammersViewModel>(this);
    }
  }
}
