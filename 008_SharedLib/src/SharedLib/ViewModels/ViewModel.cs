namespace SharedLib.ViewModels
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;

    /// <summary>
    /// Base of the view models: property set and change notification (with old and new value) through the
    /// <see cref="OnPropertyChanging"/> hook, command reset and (deferred) refresh. Free of WPF types.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        private static readonly ConcurrentDictionary<Tuple<Type, string>, bool> ignoredProperties =
            new ConcurrentDictionary<Tuple<Type, string>, bool>();

        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly object refreshLock = new object();
        private Timer refreshTimer;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the delay in milliseconds after which <see cref="DeferrRefresh"/> refreshes.
        /// </summary>
        protected int DeferredRefreshDelay { get; set; } = 250;

        public void ResetCommands()
        {
            OnResetCommands();
        }

        public void Refresh()
        {
            OnRefresh();
        }

        /// <summary>
        /// Refreshes once after <see cref="DeferredRefreshDelay"/>; calls made meanwhile restart the delay.
        /// The refresh runs on the synchronization context that created the view model.
        /// </summary>
        public void DeferrRefresh()
        {
            lock (refreshLock)
            {
                if (refreshTimer == null)
                    refreshTimer = new Timer(OnDeferredRefresh);

                refreshTimer.Change(DeferredRefreshDelay, Timeout.Infinite);
            }
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            var e = new PropertyChangedEventArgsEx(propertyName, value, field);
            if (!OnPropertyChanging(this, e))
                return false;

            field = value;
            PropertyChanged?.Invoke(this, e);
            return true;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged(PropertyChangedEventArgsEx e)
        {
            RaisePropertyChanged(this, e);
        }

        /// <summary>
        /// Reports a change of this view model or of one of its items (<paramref name="sender"/>) through
        /// <see cref="OnPropertyChanging"/>, then raises it; a change without name and values is ignored.
        /// </summary>
        protected void RaisePropertyChanged(object sender, PropertyChangedEventArgsEx e)
        {
            if (e == null)
                return;

            if (OnPropertyChanging(sender, e))
                PropertyChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Called before a change is applied and raised; returning false cancels it.
        /// </summary>
        protected virtual bool OnPropertyChanging(object sender, PropertyChangedEventArgsEx e)
        {
            return true;
        }

        /// <summary>
        /// Tells whether the sender's property is marked with <see cref="IgnorePropertyModificationAttribute"/>
        /// (a change of it is no modification). A change of the whole object (empty name) is ignored as well.
        /// </summary>
        protected bool IsIgnoredProperty(object sender, string propertyName)
        {
            if (sender == null || string.IsNullOrEmpty(propertyName))
                return true;

            return ignoredProperties.GetOrAdd(Tuple.Create(sender.GetType(), propertyName), key =>
                key.Item1.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(p => p.Name == key.Item2)
                    .Any(p => p.IsDefined(typeof(IgnorePropertyModificationAttribute), true)));
        }

        protected virtual void OnResetCommands()
        {
        }

        /// <summary>
        /// Makes the bindings read every property again.
        /// </summary>
        protected virtual void OnRefresh()
        {
            RaisePropertyChanged(string.Empty);
        }

        private void OnDeferredRefresh(object state)
        {
            if (context != null)
                context.Post(s => Refresh(), null);
            else
                Refresh();
        }
    }
}
