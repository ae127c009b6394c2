namespace SharedLib
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Property change notification carrying the new and the old value.
    /// </summary>
    public class PropertyChangedEventArgsEx : PropertyChangedEventArgs
    {
        public PropertyChangedEventArgsEx(string propertyName, object newValue, object oldValue)
            : base(propertyName)
        {
            NewValue = newValue;
            OldValue = oldValue;
        }

        public object NewValue { get; }

        public object OldValue { get; }
    }

    /// <summary>
    /// Marks a property whose changes are not counted as modifications of the view model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public sealed class IgnorePropertyModificationAttribute : Attribute
    {
    }
}
