namespace SharedLib.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// Base of the window view models (the WPF stack of <see cref="ValidatingViewModel"/>): change notification, the
    /// dispatcher of the application's UI thread, command re-query and refresh.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        protected ViewModelBase()
        {
            UIDispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the dispatcher of the UI thread that owns the view model's collections.
        /// </summary>
        public Dispatcher UIDispatcher { get; protected set; }

        /// <summary>
        /// Makes the commands query their executable state again.
        /// </summary>
        public void ResetCommands()
        {
            OnResetCommands();
        }

        public void Refresh()
        {
            OnRefresh();
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnResetCommands()
        {
            UIDispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
        }

        /// <summary>
        /// Makes the bindings read every property again.
        /// </summary>
        protected virtual void OnRefresh()
        {
            RaisePropertyChanged(string.Empty);
        }
    }
}
