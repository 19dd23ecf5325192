/*
 * Attached properties let XAML give a SessionSelectControl an ICommand and a command parameter.
 * Setting either one finds or creates a single behavior object for that control, stores it in a
 * third attached property, and passes the new value to it. Command and parameter may be set in
 * either order, because both reach the same behavior instance. On elements that are not
 * SessionSelectControl, the values are stored but never forwarded.
 */
using System.Windows;
using System.Windows.Input;
using Components;

namespace ComponentsWPF.Behaviors.Commands
{
    public class SessionSelectDescrBlur
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(SessionSelectDescrBlur), new PropertyMetadata(OnSetCommandCallback));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(SessionSelectDescrBlur), new PropertyMetadata(OnSetCommandParameterCallback));

        /// <summary>
        /// This property registers no metadata, so its default is null. That null is what tells
        /// GetOrCreateSessionSelectBehavior to build the first behavior for a control.
        /// </summary>
        public static readonly DependencyProperty CommandBehaviorProperty = DependencyProperty.RegisterAttached("CommandBehavior", typeof(SessionSelectDescrBlurCommandBehavior), typeof(SessionSelectDescrBlur), null);

        private static void OnSetCommandCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sessionselect = d as SessionSelectControl;
            if (sessionselect != null)
            {
                SessionSelectDescrBlurCommandBehavior behavior = GetOrCreateSessionSelectBehavior(sessionselect);
                // A cleared value, or one that is not an ICommand, arrives here as null.
                behavior.Command = e.NewValue as ICommand;
            }
        }

        private static SessionSelectDescrBlurCommandBehavior GetOrCreateSessionSelectBehavior(SessionSelectControl sessionselect)
        {
            // Both callbacks share this lookup, so whichever property is set first creates the
            // behavior and the other one reuses it.
            var behavior = sessionselect.GetValue(CommandBehaviorProperty) as SessionSelectDescrBlurCommandBehavior;
            if (behavior == null)
            {
                behavior = new SessionSelectDescrBlurCommandBehavior(sessionselect);
                // The behavior is stored on the control itself, so each control keeps its own
                // instance.
                sessionselect.SetValue(CommandBehaviorProperty, behavior);
            }
            return behavior;
        }

        private static void OnSetCommandParameterCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sessionselect = d as SessionSelectControl;
            if (sessionselect != null)
            {
                SessionSelectDescrBlurCommandBehavior behavior = GetOrCreateSessionSelectBehavior(sessionselect);
                // The parameter is passed on unchanged, including null.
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

        public static SessionSelectDescrBlurCommandBehavior GetCommandBehavior(DependencyObject obj)
        {
            return (SessionSelectDescrBlurCommandBehavior)obj.GetValue(CommandBehaviorProperty);
        }

        public static void SetCommandBehavior(DependencyObject obj, SessionSelectDescrBlurCommandBehavior value)
        {
            obj.SetValue(CommandBehaviorProperty, value);
        }
    }
}
