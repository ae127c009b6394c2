namespace SharedLib.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using SharedLib.Views;

    /// <summary>
    /// A view model bound to its view (it becomes the view's data context) that validates its properties by their
    /// data annotations and reports the errors through <see cref="INotifyDataErrorInfo"/>.
    /// </summary>
    public abstract class ValidateViewModelBase<TView> : ViewModel, INotifyDataErrorInfo, IValidateViewModelBase
        where TView : IView
    {
        private readonly Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        protected ValidateViewModelBase()
        {
        }

        protected ValidateViewModelBase(TView view)
        {
            ViewCore = view;
            if (view != null)
                view.DataContext = this;
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Gets the view of this view model.
        /// </summary>
        protected TView ViewCore { get; private set; }

        /// <summary>
        /// Gets the view of this view model, for the view that shows it.
        /// </summary>
        public TView View
        {
            get { return ViewCore; }
        }

        public virtual bool HasErrors
        {
            get
            {
                lock (errors)
                    return errors.Count > 0;
            }
        }

        public virtual bool IsValid
        {
            get { return !HasErrors; }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            lock (errors)
            {
                if (string.IsNullOrEmpty(propertyName))
                    return errors.Values.SelectMany(x => x).ToList();

                List<string> list;
                return errors.TryGetValue(propertyName, out list) ? list.ToList() : new List<string>();
            }
        }

        /// <summary>
        /// Validates every property that carries validation attributes.
        /// </summary>
        public void Validate()
        {
            var properties = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.IsDefined(typeof(ValidationAttribute), true));

            foreach (var property in properties)
                ValidateProperty(property.Name, property.GetValue(this, null));
        }

        protected bool SetPropertyAndValidate<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            var changed = SetProperty(ref field, value, propertyName);
            ValidateProperty(propertyName, value);
            return changed;
        }

        /// <summary>
        /// Checks the value against the property's validation attributes and replaces the property's errors.
        /// </summary>
        protected void ValidateProperty(string propertyName, object value)
        {
            var results = new List<ValidationResult>();
            var context = new ValidationContext(this, null, null) { MemberName = propertyName };
            Validator.TryValidateProperty(value, context, results);

            SetErrors(propertyName, results.Select(r => r.ErrorMessage));
            AfterValidatePropery(propertyName, value);
        }

        /// <summary>
        /// Called after a property has been validated, to apply rules of the view model itself.
        /// </summary>
        protected virtual void AfterValidatePropery(string propertyName, object value)
        {
        }

        protected void RemoveError(string propertyName)
        {
            lock (errors)
            {
                if (!errors.Remove(propertyName))
                    return;
            }
            OnErrorsChanged(propertyName);
        }

        protected void RaiseErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            ErrorsChanged?.Invoke(sender, e);
            RaisePropertyChanged(nameof(HasErrors));
            RaisePropertyChanged(nameof(IsValid));
            ResetCommands();
        }

        private void SetErrors(string propertyName, IEnumerable<string> messages)
        {
            var list = messages.ToList();
            bool changed;
            lock (errors)
            {
                List<string> old;
                errors.TryGetValue(propertyName, out old);
                changed = !(old ?? new List<string>()).SequenceEqual(list);
                if (list.Count > 0)
                    errors[propertyName] = list;
                else
                    errors.Remove(propertyName);
            }
            if (changed)
                OnErrorsChanged(propertyName);
        }

        private void OnErrorsChanged(string propertyName)
        {
            RaiseErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
