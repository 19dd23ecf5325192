/*
 * Resolves the balance view model on load and turns clicks on DataGrid column headers into unit
 * changes. A preview mouse-down climbs from the clicked element to a cell or column header.
 * Clicking the speed header or one of the four plane headers shows the next child of that header's
 * StackPanel, and that child's index becomes the new unit in the view model. Vibration unit
 * changes are also published on the coordinator's local event aggregator with the matching entry
 * of orderedUnits.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Infrastructure.Base;
using Infrastructure.Events;
using Infrastructure.Calculations;
using Infrastructure.Calculations.Enums;
using ComponentsWPF.Device.ViewModels;

namespace ComponentsWPF.Device.Views
{
    public partial class BalanceView : UserControl
    {
        #region Fields

        /// <summary>
        /// Taken once in the constructor; it is null-checked before publishing, so units still
        /// change in the view model without it.
        /// </summary>
        private ViewModelCoordinatorBase coordinator;
        private BalanceViewModel ownVM;
        /// <summary>
        /// Order matches the child order of each vibration header StackPanel and the unit index of
        /// BalancePlane.GetCurrentVibration (0 acceleration, 1 velocity, 2 displacement, 3
        /// voltage); the index from GetNextStackPanelTextIndex picks the unit here, so all three
        /// must change together.
        /// </summary>
        private readonly UnitsVibration[] orderedUnits = new UnitsVibration[]
            {
                UnitsVibration.Acceleration, UnitsVibration.Velocity,
                UnitsVibration.Displacement, UnitsVibration.Voltage
            };

        #endregion // Fields

        #region Constructor

        public BalanceView()
        {
            InitializeComponent();
            coordinator = ViewModelBase.CurrentCoordinator;
            // A local null blocks inheriting the parent's DataContext, so Loaded sees null and
            // supplies the view model; on any later Loaded the null test there keeps the first
            // view model.
            DataContext = null;
        }

        #endregion

        #region Event handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(DataContext == null)
            {
                // The designer path builds a view model directly instead of asking the
                // coordinator.
                if(DesignerProperties.GetIsInDesignMode(this))
                    ownVM = new BalanceViewModel(100010);
                else
                    ownVM = coordinator.ResolveViewModel<BalanceViewModel>(this);
                DataContext = ownVM;
            }
        }

        private void LayoutDataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // While the view model forbids selection, every mouse press is swallowed here, before
            // the grid can select or react to a header; with no view model yet this check is
            // skipped.
            if(ownVM != null && !ownVM.SelectingAllowed())
            {
                e.Handled = true;
                return;
            }
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            Run run = dep as Run;
            // A Run is not a Visual, so VisualTreeHelper.GetParent would throw on it; the Runs of
            // the plane headers are mapped to their header's StackPanel so the walk below starts
            // from a visual.
            if(run != null)
            {
                switch(run.Name)
                {
                    case "RunA0":
                    case "RunA1":
                    case "RunA2":
                    case "RunA3":
                    case "RunA4":
                        dep = SPA;
                        break;
                    case "RunB0":
                    case "RunB1":
                    case "RunB2":
                    case "RunB3":
                    case "RunB4":
                        dep = SPB;
                        break;
                    case "RunC0":
                    case "RunC1":
                    case "RunC2":
                    case "RunC3":
                    case "RunC4":
                        dep = SPC;
                        break;
                    case "RunD0":
                    case "RunD1":
                    case "RunD2":
                    case "RunD3":
                    case "RunD4":
                        dep = SPD;
                        break;
                }
            }
            // Climbs to the nearest cell or column header; a non-visual start, such as a Run not
            // listed above, throws and is treated as neither.
            try
            {
                while(dep != null && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                    dep = VisualTreeHelper.GetParent(dep);
            }
            catch
            {
                dep = null;
            }
            if(dep == null)
                return;
            // Cell clicks leave here unhandled, so normal row selection goes on; only headers
            // whose content is a named StackPanel act.
            DataGridColumnHeader header = dep as DataGridColumnHeader;
            if(header != null && header.Column != null)
            {
                StackPanel sp = header.Column.Header as StackPanel;
                if(sp != null && !string.IsNullOrEmpty(sp.Name))
                {
                    switch(sp.Name)
                    {
                        case "SPS":
                            ChangeSUnitHeader(sp);
                            e.Handled = true;
                            break;
                        case "SPA":
                        case "SPB":
                        case "SPC":
                        case "SPD":
                            // The third letter of the name, such as A in SPA, is what GetPlaneNr
                            // receives.
                            ChangeVUnitHeader(sp, BalancePlane.GetPlaneNr(sp.Name[2]));
                            e.Handled = true;
                            break;
                    }
                }
            }
        }

        #endregion // Event handlers
        
        #region Methods

        private void ChangeSUnitHeader(StackPanel sp)
        {
            if(sp != null && ownVM != null)
                ownVM.ChangeSpeedUnit(GetNextStackPanelTextIndex(sp));
        }

        private void ChangeVUnitHeader(StackPanel sp, int plane)
        {
            if(sp != null && ownVM != null)
            {
                int index = GetNextStackPanelTextIndex(sp);
                ownVM.ChangeVibrationUnit(plane, index);
                if(coordinator != null)
                    coordinator.LocalEventAggregator.GetEvent<BalanceDisplayedVibrationChanged>().
                        Publish(new BalanceDisplayedVibrationChangedEventArgs(plane, orderedUnits[index]));
            }
        }

        /// <summary>
        /// Steps the visible child forward and returns its index: with four children and child 3
        /// visible, 3 becomes 4, wraps to 0, and only child 0 stays visible. With none visible,
        /// index 0 is assumed and child 1 is shown; a null or empty panel returns 0.
        /// </summary>
        private int GetNextStackPanelTextIndex(StackPanel sp)
        {
            int index = 0;
            if(sp != null)
            {
                for(int i = 0; i < sp.Children.Count; i++)
                    if(sp.Children[i].Visibility == Visibility.Visible)
                    {
                        index = i;
                        break;
                    }
                if(++index >= sp.Children.Count)
                    index = 0;
                for(int i = 0; i < sp.Children.Count; i++)
                    sp.Children[i].Visibility = (i == index? Visibility.Visible: Visibility.Collapsed);
            }
            return index;
        }
        #endregion // Methods
    }
}
