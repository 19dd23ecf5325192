// Stand-in for Prism 4 (Microsoft.Practices.Prism.Commands: delegate, composite and behaviour commands), written from this program's callers.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>What DelegateCommand and DelegateCommand&lt;T&gt; share: ICommand plumbing and IActiveAware.</summary>
    public abstract class DelegateCommandBase : ICommand, IActiveAware
    {
        private readonly Action<object> executeMethod;
        private readonly Func<object, bool> canExecuteMethod;
        private readonly List<EventHandler> canExecuteHandlers = new List<EventHandler>();
        private bool isActive;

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

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive == value) return;
                isActive = value;
                OnIsActiveChanged();
            }
        }

        public virtual event EventHandler IsActiveChanged;

        protected virtual void OnIsActiveChanged()
        {
            EventHandler handler = IsActiveChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action executeMethod;
        private readonly Func<bool> canExecuteMethod;

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
            : base(o => executeMethod(), o => canExecuteMethod == null || canExecuteMethod())
        {
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        public void Execute() { executeMethod(); }

        public bool CanExecute() { return canExecuteMethod == null || canExecuteMethod(); }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> executeMethod;
        private readonly Func<T, bool> canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
            : base(o => executeMethod((T)o), o => canExecuteMethod == null || canExecuteMethod((T)o))
        {
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        public void Execute(T parameter) { executeMethod(parameter); }

        public bool CanExecute(T parameter) { return canExecuteMethod == null || canExecuteMethod(parameter); }
    }

    /// <summary>
    /// Runs every registered command. With monitorCommandActivity, registered commands that are
    /// IActiveAware take part only while active (commands that are not IActiveAware always do).
    /// CanExecute is true when at least one command takes part and all that take part can execute.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> registeredCommands = new List<ICommand>();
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

        public virtual void RegisterCommand(ICommand command)
        {
            if (command == null) throw new ArgumentNullException("command");
            if (ReferenceEquals(command, this)) throw new ArgumentException("A composite command cannot register itself.");
            lock (registeredCommands)
            {
                if (registeredCommands.Contains(command))
                    throw new InvalidOperationException("The command is already registered with this composite command.");
                registeredCommands.Add(command);
            }
            command.CanExecuteChanged += onRegisteredCommandChanged;
            var activeAware = command as IActiveAware;
            if (monitorCommandActivity && activeAware != null) activeAware.IsActiveChanged += onRegisteredCommandChanged;
            OnCanExecuteChanged();
        }

        public virtual void UnregisterCommand(ICommand command)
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

        public virtual bool CanExecute(object parameter)
        {
            bool any = false;
            foreach (ICommand command in Snapshot())
            {
                if (!ShouldExecute(command)) continue;
                if (!command.CanExecute(parameter)) return false;
                any = true;
            }
            return any;
        }

        public virtual void Execute(object parameter)
        {
            foreach (ICommand command in Snapshot())
                if (ShouldExecute(command)) command.Execute(parameter);
        }

        protected virtual bool ShouldExecute(ICommand command)
        {
            var activeAware = command as IActiveAware;
            return !monitorCommandActivity || activeAware == null || activeAware.IsActive;
        }

        public event EventHandler CanExecuteChanged
        {
            add { lock (canExecuteHandlers) canExecuteHandlers.Add(value); }
            remove { lock (canExecuteHandlers) canExecuteHandlers.Remove(value); }
        }

        protected virtual void OnCanExecuteChanged()
        {
            CommandEvents.Raise(this, () => { lock (canExecuteHandlers) return canExecuteHandlers.ToArray(); });
        }

        private ICommand[] Snapshot()
        {
            lock (registeredCommands) return registeredCommands.ToArray();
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

        protected T TargetObject
        {
            get { return targetObject.Target as T; }
        }

        protected virtual void UpdateEnabledState()
        {
            T target = TargetObject;
            if (target == null)
                Command = null;
            else if (Command != null)
                target.IsEnabled = Command.CanExecute(CommandParameter);
        }

        protected virtual void ExecuteCommand()
        {
            if (Command != null) Command.Execute(CommandParameter);
        }
    }
}
