namespace SkinInterfaces
{
    using System;
    using System.Threading;
    using System.Windows.Input;

    /// <summary>
    /// A command whose owner tells it when its executable state may have changed.
    /// </summary>
    public interface IExecutionChangedAwareCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }

    /// <summary>
    /// A command made of a can-execute and an execute delegate. <see cref="RaiseCanExecuteChanged"/> may be called
    /// from any thread: the change is raised on the thread (synchronization context) that created the command.
    /// </summary>
    public class SimpleCommand<TCan, TExec> : IExecutionChangedAwareCommand
    {
        private readonly Func<TCan, bool> canExecute;
        private readonly Action<TExec> execute;
        private readonly SynchronizationContext context;
        private readonly int ownerThreadId;

        public SimpleCommand(Func<TCan, bool> canExecute, Action<TExec> execute)
        {
            this.canExecute = canExecute;
            this.execute = execute;
            context = SynchronizationContext.Current;
            ownerThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public event EventHandler CanExecuteChanged;

        public virtual bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute((TCan)parameter);
        }

        public virtual void Execute(object parameter)
        {
            execute?.Invoke((TExec)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged == null)
                return;

            if (context != null && Thread.CurrentThread.ManagedThreadId != ownerThreadId)
                context.Post(state => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
            else
                CanExecuteChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The command type of the list view models' actions, which skins may gate by the user's claims.
    /// </summary>
    public class ClaimAwareCommand<TCan, TExec> : SimpleCommand<TCan, TExec>
    {
        public ClaimAwareCommand(Func<TCan, bool> canExecute, Action<TExec> execute)
            : base(canExecute, execute)
        {
        }
    }

    /// <summary>
    /// A command with settable delegates, re-queried by WPF's <see cref="CommandManager"/>.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        public Func<object, bool> CanExecuteDelegate { get; set; }

        public Action<object> ExecuteDelegate { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return CanExecuteDelegate == null || CanExecuteDelegate(parameter);
        }

        public void Execute(object parameter)
        {
            ExecuteDelegate?.Invoke(parameter);
        }
    }

    /// <summary>
    /// The sender and arguments of a UI event handed to a command.
    /// </summary>
    public class EventToCommandArgs
    {
        public EventToCommandArgs(object sender, EventArgs eventArgs)
        {
            Sender = sender;
            EventArgs = eventArgs;
        }

        public object Sender { get; }

        public EventArgs EventArgs { get; }
    }

    /// <summary>
    /// Kind of dialog window a view model shows.
    /// </summary>
    public enum DialogType
    {
        Basic
    }
}
