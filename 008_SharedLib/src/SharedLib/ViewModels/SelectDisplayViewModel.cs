/*
 * Value-and-display pairs for selection lists. The two-parameter class holds a value and what is
 * shown for it, each raising change notification through SetProperty. The one-parameter variant
 * fixes the display type to string. The three-parameter variant also carries an entity that must
 * not be null.
 */
using CoreLib;
using System;

namespace SharedLib.ViewModels
{
    public class SelectDisplayViewModel<TValue, TDisplayValue>: PropertyChangedBase
    {
        public SelectDisplayViewModel()
        {

        }
        public SelectDisplayViewModel(TValue value, TDisplayValue displayValue)
        {
            // Both values go through the property setters, so a subclass overriding Value or
            // DisplayValue also sees the constructor's assignment.
            this.Value = value;
            this.DisplayValue = displayValue;
        }

        TValue value;
        public virtual TValue Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.SetProperty(ref this.value, value, nameof(Value));
            }
        }

        TDisplayValue displayValue;
        public virtual TDisplayValue DisplayValue
        {
            get
            {
                return this.displayValue;
            }
            set
            {
                this.SetProperty(ref this.displayValue, value, nameof(DisplayValue));
            }
        }
    }

    public class SelectDisplayViewModel<T>: SelectDisplayViewModel<T, string>
    {
        public SelectDisplayViewModel()
        {

        }

        public SelectDisplayViewModel(T value, string displayValue): base(value, displayValue)
        {
            
        }
    }

    public class SelectDisplayViewModel<TValue, TDisplayValue, TEntity> : SelectDisplayViewModel<TValue, TDisplayValue>
    {
        public SelectDisplayViewModel(TValue value, TDisplayValue displayValue, TEntity entity) : base(value, displayValue)
        {
            // A null entity is rejected after the base constructor has already set Value and
            // DisplayValue. The protected setter lets subclasses replace the entity later.
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            this.Entity = entity;
        }

        public TEntity Entity
        {
            get { return this.entity; }
            protected set { this.SetProperty(ref this.entity, value, nameof(Entity)); }
        }
        TEntity entity;
    }
}
