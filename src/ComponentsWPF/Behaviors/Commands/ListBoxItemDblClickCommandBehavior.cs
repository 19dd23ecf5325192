using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace ComponentsWPF.Behaviors.Commands
{
    /// <summary>
    /// Runs the bound command when the list box item is double-clicked.
    /// </summary>
    public class ListBoxItemDblClickCommandBehavior : CommandBehaviorBase<ListBoxItem>
    {
        public ListBoxItemDblClickCommandBehavior(ListBoxItem target)
            : base(target)
        {
            target.MouseDoubleClick += this.TargetMouseDoubleClick;
        }

        private void TargetMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.ExecuteCommand();
        }
    }
}
