// Stand-in for Prism 4 (Microsoft.Practices.Prism.Commands: delegate, composite and behaviour commands), written from this program's callers.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// What DelegateCommand and DelegateCommand&lt;T&gt; share: ICommand plumbing, and the
    /// IsActiveChanged event that a derived IActiveAware command raises.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly Action<object> executeMethod;
        private readonly Func<object, bool> canExecuteMethod;
        /// <summary>
        /// Handlers are held strongly here, so anything subscribed to CanExecuteChanged stays
        /// reachable as long as the command is; Prism keeps these handlers only through weak
        /// references.
        /// </summary>
        private readonly List<EventHandler> canExecuteHandlers = new List<EventHandler>();

        protected DelegateCommandBase(Action<object> executeMethod, Func<object, bool> canExecuteMethod)
        {
            if (executeMethod == null) throw new ArgumentNullException("executeMethod");
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod ?? (o => true);
        }

        public event EventHandler CanExecuteChanged
        {
            add { lock (canExecuteHandlers) canExecuteHandlers.Add(value); }
            remove { lock (canExecuteHandlers) canExecuteHandlers.Remove(value); }
        }

        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }

        /// <summary>Raised on the WPF application's thread when there is one, since bound controls listen.</summary>
        protected virtual void OnCanExecuteChanged()
        {
            CommandEvents.Raise(this, () => { lock (canExecuteHandlers) return canExecuteHandlers.ToArray(); });
        }

        bool ICommand.CanExecute(object parameter) { return canExecuteMethod(parameter); }

        void ICommand.Execute(object parameter) { executeMethod(parameter); }

        /// <summary>
        /// This stub has only the event and no IsActive property, unlike Prism, whose
        /// DelegateCommandBase is itself IActiveAware; so here a delegate command counts as
        /// IActiveAware to a monitoring CompositeCommand only when a derived class implements the
        /// interface.
        /// </summary>
        public event EventHandler IsActiveChanged;

        protected virtual void OnIsActiveChanged()
        {
            EventHandler handler = IsActiveChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
            : base(o => executeMethod(), o => canExecuteMethod == null || canExecuteMethod())
        {
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> executeMethod;

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
            : base(o => executeMethod((T)o), o => canExecuteMethod == null || canExecuteMethod((T)o))
        {
            this.executeMethod = executeMethod;
        }

        public void Execute(T parameter) { executeMethod(parameter); }
    }

    /// <summary>
    /// Runs every registered command. With monitorCommandActivity, registered commands that are
    /// IActiveAware take part only while active (commands that are not IActiveAware always do).
    /// CanExecute is true when at least one command takes part and all that take part can execute.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> registeredCommands = new List<ICommand>();
        /// <summary>
        /// As in DelegateCommandBase above, these handlers are held strongly, where Prism holds a
        /// composite command's CanExecuteChanged handlers weakly.
        /// </summary>
        private readonly List<EventHandler> canExecuteHandlers = new List<EventHandler>();
        private readonly bool monitorCommandActivity;
        private readonly EventHandler onRegisteredCommandChanged;

        public CompositeCommand()
            : this(false)
        {
        }

        public CompositeCommand(bool monitorCommandActivity)
        {
            this.monitorCommandActivity = monitorCommandActivity;
            onRegisteredCommandChanged = (s, e) => OnCanExecuteChanged();
        }

        public void RegisterCommand(ICommand command)
        {
            if (command == null) throw new ArgumentNullException("command");
            // Registering the same command twice is accepted here, and the command then runs twice
            // per Execute; Prism throws InvalidOperationException for a command that is already
            // registered.
            lock (registeredCommands) registeredCommands.Add(command);
            command.CanExecuteChanged += onRegisteredCommandChanged;
            var activeAware = command as IActiveAware;
            if (monitorCommandActivity && activeAware != null) activeAware.IsActiveChanged += onRegisteredCommandChanged;
            OnCanExecuteChanged();
        }

        public void UnregisterCommand(ICommand command)
        {
            if (command == null) return;
            bool removed;
            lock (registeredCommands) removed = registeredCommands.Remove(command);
            if (!removed) return;
            command.CanExecuteChanged -= onRegisteredCommandChanged;
            var activeAware = command as IActiveAware;
            if (monitorCommandActivity && activeAware != null) activeAware.IsActiveChanged -= onRegisteredCommandChanged;
            OnCanExecuteChanged();
        }

        public bool CanExecute(object parameter)
        {
            bool any = false;
            foreach (ICommand command in Snapshot())
            {
                if (!command.CanExecute(parameter)) return false;
                any = true;
            }
            return any;
        }

        public void Execute(object parameter)
        {
            foreach (ICommand command in Snapshot()) command.Execute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { lock (canExecuteHandlers) canExecuteHandlers.Add(value); }
            remove { lock (canExecuteHandlers) canExecuteHandlers.Remove(value); }
        }

        private void OnCanExecuteChanged()
        {
            CommandEvents.Raise(this, () => { lock (canExecuteHandlers) return canExecuteHandlers.ToArray(); });
        }

        /// <summary>The registered commands that take part now.</summary>
        private ICommand[] Snapshot()
        {
            ICommand[] all;
            lock (registeredCommands) all = registeredCommands.ToArray();
            return Array.FindAll(all, command =>
            {
                var activeAware = command as IActiveAware;
                return !monitorCommandActivity || activeAware == null || activeAware.IsActive;
            });
        }
    }

    internal static class CommandEvents
    {
        /// <summary>Calls the handlers now, or through the application's dispatcher from another thread.</summary>
        public static void Raise(object sender, Func<EventHandler[]> handlers)
        {
            Action raise = () =>
            {
                foreach (EventHandler handler in handlers()) handler(sender, EventArgs.Empty);
            };
            Dispatcher dispatcher = UiDispatcher.Application;
            if (dispatcher != null && !dispatcher.CheckAccess()) dispatcher.BeginInvoke(DispatcherPriority.Normal, raise);
            else raise();
        }
    }

    /// <summary>
    /// Ties a command to a control: derived classes call ExecuteCommand from the control's event,
    /// and the control is enabled only while the command can execute.
    /// </summary>
    public class CommandBehaviorBase<T> where T : UIElement
    {
        private readonly WeakReference targetObject;
        private readonly EventHandler commandCanExecuteChangedHandler;
        private ICommand command;
        private object commandParameter;

        public CommandBehaviorBase(T targetObject)
        {
            this.targetObject = new WeakReference(targetObject);
            commandCanExecuteChangedHandler = (s, e) => UpdateEnabledState();
        }

        public ICommand Command
        {
            get { return command; }
            set
            {
                if (command != null) command.CanExecuteChanged -= commandCanExecuteChangedHandler;
                command = value;
                if (command != null)
                {
                    command.CanExecuteChanged += commandCanExecuteChangedHandler;
                    UpdateEnabledState();
                }
            }
        }

        public object CommandParameter
        {
            get { return commandParameter; }
            set
            {
                if (commandParameter == value) return;
                commandParameter = value;
                UpdateEnabledState();
            }
        }

        protected virtual void UpdateEnabledState()
        {
            T target = targetObject.Target as T;
            if (target != null && Command != null)
                target.IsEnabled = Command.CanExecute(CommandParameter);
        }

        protected virtual void ExecuteCommand()
        {
            if (Command != null) Command.Execute(CommandParameter);
        }
    }
}
