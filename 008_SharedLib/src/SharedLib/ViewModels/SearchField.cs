using SharedLib.Views;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace SharedLib.ViewModels
{
    /// <summary>
    /// Defines a searchable field of an entity.
    /// </summary>
    /// <typeparam name="TDataType">Specifies the value type of the field.</typeparam>

    [InheritedExport(typeof(ISearchField))]
    public abstract class SearchField<TDataType> :
        ValidateViewModelBase<NullView>,
        ISearchField
    {
        /// <summary>
        /// Implementations may store the value in the protected value field.
        /// </summary>
        public abstract TDataType Value{ get; set;}
        protected TDataType value;

        public virtual string DisplayName
        {
            get { return this.displayName; }
            set { this.SetProperty(ref this.displayName, value, nameof(DisplayName)); }
        }
        string displayName;

        public virtual System.Type ValueType
        {
            get { return typeof(TDataType); }
        }

        object ISearchField.Value
        {
            get { return this.Value; }
            // A value of another type throws InvalidCastException. A null throws when TDataType is
            // a non-nullable value type.
            set { this.Value = (TDataType)value; }
        }

        public bool HasValue
        {
            get 
            {
                // A value whose text form is empty or whitespace, such as "  ", counts as no
                // value.
                if (this.Value != null)
                {
                    return !string.IsNullOrWhiteSpace(this.Value.ToString());
                }
                return false;
            }
        }

        /// <summary>
        /// Returns a list of properties of the source enitity the surch is 
        /// applied to.
        /// </summary>
        public IEnumerable<string> TargetProperties
        {
            get
            {
                // One name for each PropertyMapAttribute returned by GetAttributes. The result is
                // empty when there are none.
                return this.GetAttributes().OfType<PropertyMapAttribute>().Select(x => x.PropertyName);
            }
        }
    }
}
