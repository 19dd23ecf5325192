/*
 * Attached properties let XAML give a DataGrid an ICommand and a parameter. Setting either one on
 * a DataGrid creates a DataGridSelectionChangedCommandBehavior the first time and stores it in a
 * third attached property on that grid. Each later change is then passed on to that stored
 * behavior. Because both callbacks share the one stored instance, Command and CommandParameter can
 * be set in either order. On any element other than a DataGrid, the values are stored but no
 * behavior is created.
 */
namespace ComponentsWPF.Behaviors.Commands
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;


    public static class DataGridSelectionChanged
    {
        #region Command
        /// <summary>
        /// The change callback runs only when the effective value changes, so assigning the same
        /// command again does not reach the behavior.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(DataGridSelectionChanged), new PropertyMetadata(OnSetCommandCallback));


        private static void OnSetCommandCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as DataGrid;
            // A non-DataGrid target keeps the property value, but nothing consumes it.
            if (element != null)
            {
                DataGridSelectionChangedCommandBehavior behavior = GetOrCreateDataGridBehavior(element);
                // A null value, or one that is not an ICommand, clears the behavior's command to
                // null.
                behavior.Command = e.NewValue as ICommand;
            }
        }


        /// <summary>
        /// Looks up the behavior already stored on the grid, so the Command and CommandParameter
        /// callbacks update the same instance. The first caller creates it and attaches it to the
        /// grid.
        /// </summary>
        private static DataGridSelectionChangedCommandBehavior GetOrCreateDataGridBehavior(DataGrid dg)
        {
            DataGridSelectionChangedCommandBehavior behavior = dg.GetValue(CommandBehaviorProperty) as DataGridSelectionChangedCommandBehavior;
            if (behavior == null)
            {
                behavior = new DataGridSelectionChangedCommandBehavior(dg);
                dg.SetValue(CommandBehaviorProperty, behavior);
            }
            return behavior;
        }


        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }


        public static void SetCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandProperty, value);
        }
        #endregion


        #region CommandParameter
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(DataGridSelectionChanged), new PropertyMetadata(OnSetCommandParameterCallback));


        private static void OnSetCommandParameterCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as DataGrid;
            if (element != null)
            {
                DataGridSelectionChangedCommandBehavior behavior = GetOrCreateDataGridBehavior(element);
                // The parameter is passed on as is, including null.
                behavior.CommandParameter = e.NewValue;
            }
        }


        public static object GetCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(CommandParameterProperty);
        }


        public static void SetCommandParameter(DependencyObject obj, object value)
        {
            obj.SetValue(CommandParameterProperty, value);
        }
        #endregion


        #region GetCommandBehavior
        /// <summary>
        /// Holds the per-grid behavior instance. It is registered without metadata, so it has no
        /// default value and no change callback.
        /// </summary>
        public static readonly DependencyProperty CommandBehaviorProperty =
            DependencyProperty.RegisterAttached("CommandBehavior", typeof(DataGridSelectionChangedCommandBehavior), typeof(DataGridSelectionChanged), null);


        public static DataGridSelectionChangedCommandBehavior GetCommandBehavior(DependencyObject obj)
        {
            return (DataGridSelectionChangedCommandBehavior)obj.GetValue(CommandBehaviorProperty);
        }


        public static void SetCommandBehavior(DependencyObject obj, DataGridSelectionChangedCommandBehavior value)
        {
            obj.SetValue(CommandBehaviorProperty, value);
        }
        #endregion
    }
}
