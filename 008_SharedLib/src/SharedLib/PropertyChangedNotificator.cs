namespace SharedLib
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    [Serializable]
    public class PropertyChangedNotificator : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }

    [Serializable]
    public class PropertyChangedBase : PropertyChangedNotificator
    {
        /// <summary>
        /// Stores the value and notifies the change (with old and new value); returns false when the value was already set.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            var oldValue = field;
            field = value;
            RaisePropertyChanged(new PropertyChangedEventArgsEx(propertyName, value, oldValue));
            return true;
        }
    }
}
