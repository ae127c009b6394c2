namespace SharedLib
{
    using System;
    using System.ComponentModel;

    [Serializable]
    public class PropertyChangedNotificator : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    [Serializable]
    public class PropertyChangedBase : PropertyChangedNotificator
    {
    }
}
