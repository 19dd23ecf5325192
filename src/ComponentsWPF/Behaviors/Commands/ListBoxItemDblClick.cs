/*
 * Attached properties that let markup give a ListBoxItem a command and a command parameter, which
 * are passed on to a ListBoxItemDblClickCommandBehavior object that is stored on the item in a
 * third attached property. Setting either Command or CommandParameter fires a change callback. The
 * callback finds or creates the item's behavior and copies the new value onto it, so the two
 * properties can be set in any order and both reach the same behavior instance. An element that is
 * not a ListBoxItem still stores the values but gets no behavior. The Get/Set pairs are the static
 * accessors WPF expects for attached properties.
 */
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace ComponentsWPF.Behaviors.Commands
{
    public class ListBoxItemDblClick
    {
        public static readonly DependencyProperty CommandProperty = 
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(ListBoxItemDblClick),
            new PropertyMetadata(OnSetCommandCallback));

        public static readonly DependencyProperty CommandParameterProperty = 
            DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(ListBoxItemDblClick),
            new PropertyMetadata(OnSetCommandParameterCallback));

        /// <summary>
        /// Registered with no metadata and no callback, so it only holds the per-item behavior
        /// instance that the other two callbacks share.
        /// </summary>
        public static readonly DependencyProperty CommandBehaviorProperty = 
            DependencyProperty.RegisterAttached("CommandBehavior", typeof(ListBoxItemDblClickCommandBehavior), 
            typeof(ListBoxItemDblClick), null);

        private static void OnSetCommandCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var itemBox = d as ListBoxItem;
            if (itemBox != null)
            {
                var behavior = GetOrCreateListBoxItemBehavior(itemBox);
                // A new value that is not an ICommand, including a cleared binding's null, sets
                // the behavior's Command to null.
                behavior.Command = e.NewValue as ICommand;
            }
        }

        /// <summary>
        /// Creates the behavior once and stores it on the item, so later Command and
        /// CommandParameter changes update that instance instead of creating a second one for the
        /// same item.
        /// </summary>
        private static ListBoxItemDblClickCommandBehavior GetOrCreateListBoxItemBehavior(ListBoxItem itemBox)
        {
            var behavior = itemBox.GetValue(CommandBehaviorProperty) as ListBoxItemDblClickCommandBehavior;
            if (behavior == null)
            {
                behavior = new ListBoxItemDblClickCommandBehavior(itemBox);
                itemBox.SetValue(CommandBehaviorProperty, behavior);
            }

            return behavior;
        }

        private static void OnSetCommandParameterCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var itemBox = d as ListBoxItem;
            if (itemBox != null)
            {
                var behavior = GetOrCreateListBoxItemBehavior(itemBox);
                behavior.CommandParameter = e.NewValue;
            }
        }

        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandProperty, value);
        }

        public static object GetCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(DependencyObject obj, object value)
        {
            obj.SetValue(CommandParameterProperty, value);
        }

        public static ListBoxItemDblClickCommandBehavior GetCommandBehavior(DependencyObject obj)
        {
            // Returns null for an element whose Command and CommandParameter were never set,
            // because the behavior is only created by those callbacks.
            return (ListBoxItemDblClickCommandBehavior)obj.GetValue(CommandBehaviorProperty);
        }

        public static void SetCommandBehavior(DependencyObject obj, ListBoxItemDblClickCommandBehavior value)
        {
            obj.SetValue(CommandBehaviorProperty, value);
        }
    }
}
