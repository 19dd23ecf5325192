/*
 * Resolves a DigitalChannelListViewModel from the current coordinator in the constructor, unless
 * in the designer or a DataContext was already set in XAML; the local value then overrides any
 * inherited one.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Infrastructure;
using Infrastructure.Base;
using Microsoft.Practices.Prism.Regions;

namespace ComponentsWPF.Device.Views
{
    public partial class DigitalCursorValuesPG2View : UserControl
    {
        #region Constructor

        public DigitalCursorValuesPG2View()
        {
            InitializeComponent();
            if(!DesignerProperties.GetIsInDesignMode(this) && DataContext == null)
                DataContext = ViewModelBase.CurrentCoordinator.ResolveViewModel<ViewModels.DigitalChannelListViewModel>(this);
        }

        #endregion
    }
}
