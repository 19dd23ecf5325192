/*
 * Runs the Prism command behavior's command every time the wrapped DataGrid's selection changes,
 * by subscribing in the constructor and calling ExecuteCommand from the handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace ComponentsWPF.Behaviors.Commands
{
    public class DataGridSelectionChangedCommandBehavior : Microsoft.Practices.Prism.Commands.CommandBehaviorBase<DataGrid>
    {
        public DataGridSelectionChangedCommandBehavior(DataGrid target): base(target)
        {
            target.SelectionChanged += new SelectionChangedEventHandler(TargetSelectionChanged);
        }

        private void TargetSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ExecuteCommand();
        }
    }
}
