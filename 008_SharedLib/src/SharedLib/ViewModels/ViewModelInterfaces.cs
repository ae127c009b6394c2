namespace SharedLib.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using SkinInterfaces;

    public interface ISelectViewModel
    {
        IList Items { get; set; }
        object SelectedItem { get; set; }
        ObservableCollection<object> SelectedItems { get; }
    }

    public interface ISelectViewModelOfType<T>
    {
        IList<T> Items { get; set; }
        T SelectedItem { get; set; }
        ObservableCollection<T> SelectedItems { get; }
    }

    public interface IValidateViewModelBase
    {
        bool HasErrors { get; }
        void Validate();
    }

    /// <summary>
    /// A wizard step (the steps are exported under this contract).
    /// </summary>
    public interface IWizardItemViewModel
    {
    }

    /// <summary>
    /// A wizard step that is validated before the wizard moves on from it.
    /// </summary>
    public interface IWizardSwitchValidate : IValidateViewModelBase
    {
        Task<bool> SwitchValidateAsync();
    }

    public interface ICheckable
    {
        bool IsChecked { get; set; }
    }

    public interface IDisplayOrder
    {
        int DisplayOrder { get; set; }
    }

    public interface IUseOrder
    {
        int UseOrder { get; set; }
    }

    public interface IMenuItemViewModel
    {
        string Header { get; set; }
        IExecutionChangedAwareCommand Command { get; set; }
        IEnumerable<IMenuItemViewModel> Children { get; }
    }

    public interface ITreeItemViewModel
    {
        string Name { get; set; }
        ITreeItemViewModel Parent { get; set; }
        IEnumerable<ITreeItemViewModel> Children { get; }
        bool IsExpanded { get; set; }
        bool IsSelected { get; set; }
        bool? IsChecked { get; set; }
        void SetIsChecked(bool? value, bool updateChildren, bool updateParent);
        void VerifyCheckState();
        void Initialize();
    }

    public interface ITreeItemViewModelObservable : ITreeItemViewModel
    {
    }

    public interface ISearchField
    {
        object Value { get; set; }
        string DisplayName { get; set; }
        Type ValueType { get; }
        bool HasValue { get; }
        IEnumerable<string> TargetProperties { get; }
    }

    public class SelectedChangeEventArgs<T> : EventArgs
    {
        public SelectedChangeEventArgs(T newValue, T oldValue)
        {
            NewValue = newValue;
            OldValue = oldValue;
        }

        public T NewValue { get; }

        public T OldValue { get; }
    }

    /// <summary>
    /// Names a property of the searched entity that a search field applies to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class PropertyMapAttribute : Attribute
    {
        public PropertyMapAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    public static class AttributeExtensions
    {
        /// <summary>
        /// Returns the attributes declared on the object's type and its base types.
        /// </summary>
        public static IEnumerable<Attribute> GetAttributes(this object self)
        {
            return self.GetType().GetCustomAttributes(true).OfType<Attribute>();
        }
    }
}
