/*
 * Keeps two independent sources of errors for a view model: the Errors map with at most one
 * message per property name, and a lazily created collection of WPF ValidationError objects whose
 * changes call ResetCommands. IsValid is true only when both are empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace SharedLib.ViewModels
{
	public abstract class ValidatingViewModel : ViewModelBase
	{
		public ValidatingViewModel() : base()
		{
			Errors = new Dictionary<string, string>();
		}

		/// <summary>
		/// The reference is readonly but its contents are not; entries are changed only through
		/// AddError and RemoveErrors here.
		/// </summary>
		public readonly Dictionary<string, string> Errors;

		private ObservableCollection<ValidationError> validationErrors;
		public ObservableCollection<ValidationError> ValidationErrors
		{
			get
			{
				if (validationErrors == null)
				{
					validationErrors = new ObservableCollection<ValidationError>();
					validationErrors.CollectionChanged += ValidationErrorsChanged;
				}

				return validationErrors;
			}
		}

		public virtual bool IsValid
		{
			get
			{
				return ValidationErrors.Count == 0 && !HasErrors();
			}
		}

		protected virtual void ValidationErrorsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ResetCommands();
		}

		protected void AddError(string propertyName, string message)
		{
			// The first message for a property is kept; later calls for the same name are ignored
			// until RemoveErrors clears it.
			if (!Errors.ContainsKey(propertyName))
				Errors[propertyName] = message;
		}

		protected void RemoveErrors(string propertyName)
		{
			Errors.Remove(propertyName);
		}

		protected string GetErrorMessageForProperty(string propertyName)
		{
			string message;
			// For a property with no entry, TryGetValue leaves the message null, and null is what
			// the method returns.
			Errors.TryGetValue(propertyName, out message);
			return message;
		}

		protected bool HasErrors()
		{
			return Errors.Count != 0;
		}
	}
}
