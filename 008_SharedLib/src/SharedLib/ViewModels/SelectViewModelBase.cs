using SharedLib.Views;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;

namespace SharedLib.ViewModels
{
    /// <summary>
    /// Base view model holding a list of items with single and multi selection, and optional
    /// tracking of added, removed and modified items since the last reset.
    /// </summary>
    public abstract class SelectViewModelBase<TView> : ValidateViewModelBase<TView>, ISelectViewModel where TView : IView
    {
        protected IList items;
        /// <summary>
        /// CollectionView for the Items View, initialize it on first getting of ItemsView
        /// </summary>
        protected ICollectionView itemsCollectionView;
        /// <summary>
        /// when not null, will synchronize collection modifications
        /// </summary>
        protected object itemsLock = new object();
        protected ObservableCollection<object> selectedItems;
        protected object selectedItem;
        protected bool isSelectingOnlyExisting = true;
        protected bool isEnumerating;
        private bool isModificationTracking;

        public event System.EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event System.EventHandler<SelectedChangeEventArgs<object>> SelectedChanged;

        public SelectViewModelBase(TView view) : base(view) { }

        public SelectViewModelBase() { }

        /// <summary>
        /// items that can be checked in higher derived type
        /// </summary>
		[IgnorePropertyModification]
        public ObservableCollection<object> SelectedItems
        {
            get
            {
                if (selectedItems == null)
                {
                    selectedItems = new ObservableCollection<object>();
                    // Registers itemsLock with WPF so bound views take that lock when they read
                    // SelectedItems from another thread.
                    BindingOperations.EnableCollectionSynchronization(selectedItems, itemsLock);
                }

                return selectedItems;
            }
        }

        /// <summary>
        /// Indicates the currently selected item
        /// </summary>
		[IgnorePropertyModification]
        public object SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                // Null clears the selection. A non-null value outside Items is silently ignored
                // while IsSelectingContained is true, and no event is raised.
                if (value != null)
                {
                    if (IsSelectingContained && !Items.Contains(value))
                    {
						return;
                    }

                    if (!SelectedItems.Contains(value))
                    {
                        SelectedItems.Add(value);
                    }
                }

                // SelectedItems is updated before the property changes: the new item is added and
                // the previous one dropped, so both collections agree when listeners run.
                object lastSelectedItem = selectedItem;

                if (lastSelectedItem != null && lastSelectedItem != value)
				{
					if (SelectedItems.Contains(lastSelectedItem))
					{
						SelectedItems.Remove(lastSelectedItem);
					}
                }

                SetProperty(ref selectedItem, value);

                // The derived hook runs before SelectedChanged, and both receive (new, old).
                OnSelectedItemChangedCompleted(value, lastSelectedItem);

                SelectedChanged?.Invoke(this, new SelectedChangeEventArgs<object>(value, lastSelectedItem));
            }
        }

        /// <summary>
        /// collection of items in this view model
        /// </summary>
		[IgnorePropertyModification]
        public virtual IList Items
        {
            get
            {
                if (items == null)
                {
                    items = new ObservableCollection<object>();
                    // Lazily created with the same lock as SelectedItems, so both collections
                    // share one synchronization object.
                    BindingOperations.EnableCollectionSynchronization(items, itemsLock);
                }

                return items;
            }
            set
            {
                // disable collection locking on our internal collection
                if (items != null)
                {
                    // The old collection is released from WPF synchronization before Reset clears
                    // it.
                    BindingOperations.DisableCollectionSynchronization(items);
                }

                // Reset still sees the old collection here, so it is the old collection that gets
                // emptied and its tracking data cleared.
                Reset();
                
                if (value != null)
                {
                    // enable collection locking on external collection
                    BindingOperations.EnableCollectionSynchronization(value, itemsLock);

                    foreach (object item in value)
                    {
                        // addToInternal is false because value itself becomes Items below. Each
                        // item only gets change handlers (when tracking), is not recorded as
                        // added, and does not call OnAdded.
                        AddInternal(item, false, false, false);
                    }
                }

                // set internal copy to external (note that only bindings to Items get propertychanged)
                SetProperty(ref items, value);

                // force itemsview to update next access
                SetProperty(ref itemsCollectionView, null, "ItemsView");
            }
        }

        /// <summary>
		/// representation of Items as a view wrapper
        /// initialized on first getting of ItemsView
        /// </summary>
		[IgnorePropertyModification]
		public ICollectionView ItemsView
        {
            get
            {
                if (itemsCollectionView == null)
                {
                    // GetDefaultView returns the default view shared by every binding to this
                    // collection, so the filter set here applies to all of them.
                    itemsCollectionView = CollectionViewSource.GetDefaultView(Items);

                    itemsCollectionView.Filter = OnFilter;

                    BindingOperations.EnableCollectionSynchronization(itemsCollectionView, itemsLock);
                }
                
                return itemsCollectionView;
            }
        }

        /// <summary>
        /// does this view model only allows selected items that are contained only within the items collection
        /// </summary>
		[IgnorePropertyModification]
        public bool IsSelectingContained
        {
            get
            {
                return isSelectingOnlyExisting;
            }
            set
            {
                SetProperty(ref isSelectingOnlyExisting, value);
            }
        }

		[IgnorePropertyModification]
        public bool IsEnumerating
        {
            get
            {
                return isEnumerating;
            }
            set
            {
                SetProperty(ref isEnumerating, value);
            }
        }

        /// <summary>
        /// If only a single item is selected
        /// </summary>
        public bool IsSingleSelected => SelectedItems.Count == 1;

        /// <summary>
        /// If multiple items are selected
        /// </summary>
        public bool IsMultipleSelected => SelectedItems.Count > 1;

        /// <summary>
        /// If any items are selected
        /// </summary>
        public bool IsItemsSelected => SelectedItems.Count > 0;

        /// <summary>
        /// If the last element is at selected
        /// </summary>
        public bool IsSelectedLast => SelectedItem != null && SelectedItem == this.ItemsOfType<object>().Last();

        /// <summary>
        /// is the selected item the first item within the list
        /// </summary>
        public bool IsSelectedFirst => SelectedItem != null && SelectedItem == this.ItemsOfType<object>().First();

        /// <summary>
        /// if the next element would the last element in the list
        /// </summary>
        public bool IsNextLast => IsItemsSelected && Items.IndexOf(SelectedItem) + 1 == Items.Count - 1;

        /// <summary>
        /// retrieve the selected item as type T
        /// </summary>
        /// <typeparam name="T">Type of item to retrieve as </typeparam>
        /// <returns>A type T of item</returns>
        public T SelectedItemOfType<T>()
        {
            return (T)SelectedItem;
        }

        /// <summary>
        /// retrieve the selected items as type T
        /// </summary>
        /// <typeparam name="T">Type of items to retrieve as </typeparam>
        /// <returns>A collection of T</returns>
        public virtual IList<T> SelectedItemsOfType<T>()
        {
            return SelectedItems.Cast<T>().ToList();
        }

        /// <summary>
        /// retrieve all the items as an IEnumerable of the specified type
        /// </summary>
        /// <typeparam name="T">An enumerable of the specified type of element</typeparam>
        /// <returns>IEnumerable of type T</returns>
        public virtual IList<T> ItemsOfType<T>()
        {
            return Items.Cast<T>().ToList();
        }

        /// <summary>
        /// Return the internals as a specific collection
        /// </summary>
        /// <typeparam name="T">Should be derived from IList & IEnumerable</typeparam>
        /// <returns></returns>
        public T ItemsCollectionAs<T>()
        {
            return (T)Items;
        }

        public virtual void SelectFirstOrDefault()
        {
            SelectedItem = ItemsOfType<object>().FirstOrDefault();
        }

        public virtual void SelectLast()
        {
            SelectedItem = ItemsOfType<object>().LastOrDefault();
        }

        public virtual void SelectNext()
        {
            if (!IsSelectedLast)
            {
                // IndexOf returns -1 when nothing is selected, so with Count > 0 the first item
                // gets selected. With Count 0, -1 < -1 is false and nothing happens.
                var index = ItemsOfType<object>().IndexOf(SelectedItem);
                if (index < Items.Count - 1)
                    SelectedItem = Items[index + 1];
            }

        }

        public virtual void SelectPrevious()
        {
            if (!IsSelectedFirst)
            {
                // With nothing selected the index is -1, so nothing happens.
                var index = ItemsOfType<object>().IndexOf(SelectedItem);
                if (index > 0)
                    SelectedItem = Items[index - 1];
            }
        }

        public void Add(object item)
        {
            AddInternal(item);
        }

        public void Remove(object item)
        {
            RemoveInternal(item);
        }

        public void Add(IEnumerable list)
        {
            if (list == null)
            {
                throw new System.ArgumentNullException();
            }

            // OfType drops null entries, which AddInternal would reject. The ToList snapshot lets
            // list be Items itself.
            list.OfType<object>().ToList().ForEach(x => { Add(x); });
        }

        public void Remove(IEnumerable list)
        {
            if (list == null)
            {
                throw new System.ArgumentNullException();
            }

            // The snapshot allows passing Items itself, because Remove mutates Items while the
            // loop runs.
            list.OfType<object>().ToList().ForEach(x => { Remove(x); });
        }

        public void InitFrom(IEnumerable list)
        {
            if (list == null)
            {
                throw new System.ArgumentNullException();
            }

            Reset();

            // OnAdded is not called for the initial contents. Each item is still recorded as added
            // here, but ResetModifications below clears that, so the loaded contents become the
            // unmodified baseline.
            list.OfType<object>().ToList().ForEach(x => { AddInternal(x, false); });

            ResetModifications();
        }

        public void Reset()
        {
            OnReset();
        }

        public void ResetSelection()
        {
            OnResetSelection();
        }

        public bool Contains(object value)
        {
            return Items.Contains(value);
        }

        /// <summary>
        /// Null throws. The flags control whether OnAdded runs, whether the item counts as added,
        /// and whether it goes into Items.
        /// </summary>
        private void AddInternal(object item, bool notifyDerived = true, bool countAsAdded = true, bool addToInternal = true)
        {
            if (item == null) { throw new System.ArgumentNullException(nameof(item)); }
            if (IsTrackingModifications)
            {
                if (countAsAdded && !AddedItems.Contains(item))
                {
                    AddedItems.Add(item);
                }
                // Handlers are attached only while tracking is on. Items added while tracking is
                // off get no change forwarding.
                AttachINotifyPropertyChange(item);
            }

            if (addToInternal) Items.Add(item);

            if (notifyDerived)
            {
                OnAdded(item);
            }

            ResetCommands();
        }

        private void RemoveInternal(object item, bool notifyDerived = true)
        {
            if (item == null) { throw new System.ArgumentNullException(nameof(item)); }

            if (IsTrackingModifications)
            {
                DetachINotifyPropertyChange(item);

                if (ModifiedItems.ContainsKey(item))
                {
                    ModifiedItems.Remove(item);
                }

                // If the item was added since the last reset, the add and remove cancel out and it
                // is not listed as removed.
                if (!AddedItems.Remove(item)) // remove from added items
                {
                    if (!RemovedItems.Contains(item))
                    {
                        RemovedItems.Add(item);
                    }
                }

                if (item is INotifyDataErrorInfo)
                {
                    // An empty property name signals entity-level errors, so bindings re-query
                    // HasErrors after an item that carried errors is gone.
                    RaiseErrorsChanged(this, new DataErrorsChangedEventArgs(string.Empty));
                }
            }

            // Selection is cleared while the item is still in Items, before the removal below.
            if (SelectedItem == item) // set selecteditem to null if we're removing the selected item
            {
                SelectedItem = null;
            }

            Items.Remove(item);

            if (notifyDerived)
            {
                OnRemoved(item);
            }

            ResetCommands();
        }

        /// <summary>
        /// default handler after a selection event
        /// use caution when using this as it may cause problems
        /// if you remove items for example
        /// </summary>
        public virtual void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (object item in e.AddedItems)
            {
                // An added item goes into SelectedItems once, and only if it is in Items or
                // containment is not required.
                if (!SelectedItems.Contains(item) && (Items.Contains(item) || !IsSelectingContained))
                {
                    SelectedItems.Add(item);
                }
            }

            foreach (object item in e.RemovedItems)
            {
                SelectedItems.Remove(item);
                // Clearing through the setter also raises SelectedChanged.
                if (item == SelectedItem)
                {
                    SelectedItem = null;
                }
            }

            OnSelectionChangedCompleted(sender, e);

            // The original sender is forwarded, not this view model.
            SelectionChanged?.Invoke(sender, e);
        }

        /// <summary>
		/// after a selection changed has fired, and all representations have been updated
        /// </summary>        
        protected virtual void OnSelectionChangedCompleted(object sender, SelectionChangedEventArgs e)
        {
            ResetCommands();
        }

        /// <summary>
		/// after selected item changed has fired, and all representations have been updated
        /// </summary>
        protected virtual void OnSelectedItemChangedCompleted(object newItem, object oldItem)
        {
            ResetCommands();
        }

        protected virtual void OnResetSelection()
        {
            SelectedItems.Clear();
            SelectedItem = null;
        }

        protected virtual bool OnFilter(object obj)
        {
            return true;
        }

        protected virtual void OnAdded(object item) { }

        protected virtual void OnRemoved(object item) { }

        protected virtual void OnReset()
        {            
            // Remove runs on a snapshot because each call mutates Items. It detaches handlers and
            // calls OnRemoved per item. The RemovedItems entries it records are then cleared by
            // OnResetModifications.
            ItemsOfType<object>().ToList().ForEach(x => { Remove(x); });

            // Clears anything left in Items.
            Items.Clear();

            OnResetModifications();

            OnResetSelection();
        }

        protected void AttachINotifyPropertyChange(object item)
        {
            if (item is INotifyPropertyChanged)
            {
                ((INotifyPropertyChanged)item).PropertyChanged += OnItemPropertyChanged;
            }

            if (item is INotifyDataErrorInfo)
            {
                ((INotifyDataErrorInfo)item).ErrorsChanged += OnItemErrorsChanged;
            }
        }

        protected void DetachINotifyPropertyChange(object item)
        {
            if (item is INotifyPropertyChanged)
            {
                ((INotifyPropertyChanged)item).PropertyChanged -= OnItemPropertyChanged;
            }

            if (item is INotifyDataErrorInfo)
            {
                ((INotifyDataErrorInfo)item).ErrorsChanged -= OnItemErrorsChanged;
            }
        }

        protected void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!IsTrackingModifications)
            {
                return;
            }

            RaisePropertyChanged(sender, e as PropertyChangedEventArgsEx);
        }

        protected virtual void OnItemErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            if (!IsTrackingModifications)
            {
                return;
            }

            RaiseErrorsChanged(sender, e);
        }

        protected virtual void OnResetModifications()
        {
            ModifiedProperties.Clear();
            ModifiedItems.Clear();
            AddedItems.Clear();
            RemovedItems.Clear();
        }

        #region Modifications

        /// <summary>
        /// Indicates whether we're currently tracking modifications
        /// Setting false and then true again will reset modifications
        /// to current state.
        /// </summary>
        [IgnorePropertyModification]
        public bool IsTrackingModifications
        {
            get
            {
                return isModificationTracking;
            }
            protected set
            {
                // Any change of the flag clears all modification sets before the new value is
                // stored, so turning tracking off and on again makes the current state the
                // baseline.
                if (isModificationTracking != value)
                {
                    ResetModifications();
                }

                SetProperty(ref isModificationTracking, value);
            }
        }

        /// <summary>
        /// set of items that were added since the last modification reset
        /// </summary>
        public HashSet<object> AddedItems =>
            addedItems ?? (addedItems = new HashSet<object>());
        private HashSet<object> addedItems;

        /// <summary>
        /// set of items that were removed since the last modification reset
        /// </summary>
        public HashSet<object> RemovedItems =>
            removedItems ?? (removedItems = new HashSet<object>());
        private HashSet<object> removedItems;

        /// <summary>
        /// dictionary of items that were changed since the last modification reset
        /// key is the item and the value is the set of changed properties (by name)
        /// each item in the set are those properties that were modified
        /// </summary>
        public Dictionary<object, HashSet<string>> ModifiedItems =>
            modifiedItems ?? (modifiedItems = new Dictionary<object, HashSet<string>>());
        private Dictionary<object, HashSet<string>> modifiedItems;

        /// <summary>
        /// set of properties that were changed for this viewmodel
        /// </summary>
        public HashSet<string> ModifiedProperties =>
            modifiedProperties ?? (modifiedProperties = new HashSet<string>());
        private HashSet<string> modifiedProperties;

        /// <summary>
        /// Does this viewmodel or any items contain any modifications since last reset
        /// </summary>
        public virtual bool HasModifications =>
            ModifiedProperties.Count > 0 ||
            ModifiedItems.Count > 0 ||
            AddedItems.Count > 0 ||
            RemovedItems.Count > 0;

        /// <summary>
        /// resets the modifications counters, representing no modifications
        /// </summary>
        public void ResetModifications()
        {
            OnResetModifications();
        }

        /// <summary>
        /// returns as an enumerable the set of modified items as the specified type
        /// </summary>
        /// <typeparam name="T">Type to cast modified items as</typeparam>
        /// <returns>An enumerable of items that have been modified</returns>
        public virtual IEnumerable<T> GetModifiedItems<T>()
        {
            return ModifiedItems.Keys.Cast<T>();
        }

        public virtual IEnumerable<T> GetModifiedNonAdded<T>()
        {
            return ModifiedItems.Keys.Where(x => !AddedItems.Contains(x)).Cast<T>();
        }

        /// <summary>
        /// return the set of added items as an enumerable of the specified type
        /// </summary>
        /// <typeparam name="T">The type to cast items as</typeparam>
        /// <returns>An enumerable of items added</returns>
        public virtual IEnumerable<T> GetAdded<T>()
        {
            return AddedItems.Cast<T>();
        }

        /// <summary>
        /// return the set of removed items as an enumerable of the specified type
        /// </summary>
        /// <typeparam name="T">The type to cast items as</typeparam>
        /// <returns>An enumerable of items removed</returns>
        public virtual IEnumerable<T> GetRemoved<T>()
        {
            return RemovedItems.Cast<T>();
        }

        /// <summary>
        /// checks if this instance is valid, and all items
        /// are valid within this instance (if they are SharedLib.ViewModels.ValidateViewModelBase<>)
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // Item errors are only considered while tracking is on. Otherwise only this
                // instance's own errors count.
                if (!IsTrackingModifications)
                {
                    return base.IsValid;
                }

                if (base.IsValid)
                {
                    return !Items.Cast<object>()
                        .Select(x => x as INotifyDataErrorInfo)
                        .Where(y => y != null)
                        .Where(x => x.HasErrors).Any();
                }

                return false;
            }
        }

        /// <summary>
        /// checks this instance has any errors, and all items
        /// are valid within this instance (if they are SharedLib.ViewModels.ValidateViewModelBase<>)
        /// </summary>
        public override bool HasErrors
        {
            get
            {
                if (!IsTrackingModifications)
                {
                    return base.HasErrors;
                }

                if (!base.HasErrors)
                {
                    return Items.Cast<object>()
                        .Select(x => x as INotifyDataErrorInfo)
                        .Where(y => y != null)
                        .Where(x => x.HasErrors).Any();
                }

                return true;
            }
        }

        #endregion Modifications

        #region Overrides

        protected override void OnRefresh()
        {
            ItemsView.Refresh();
        }

        protected override bool OnPropertyChanging(object sender, PropertyChangedEventArgsEx e)
        {
            // detect if the property being set has IgnorePropertyModification as an attribute on the property
            if (IsTrackingModifications && sender.GetType().GetProperty(e.PropertyName).GetCustomAttribute<IgnorePropertyModificationAttribute>() == null)
            {
                // Changes to this view model's own properties go to ModifiedProperties. Changes
                // forwarded from items go to ModifiedItems, keyed by the item.
                if (ReferenceEquals(this, sender))
                {
                    if (!ModifiedProperties.Contains(e.PropertyName))
                    {
                        ModifiedProperties.Add(e.PropertyName);
                    }
                }
                else
                {
                    if (!ModifiedItems.ContainsKey(sender))
                    {
                        ModifiedItems.Add(sender, new HashSet<string>());
                    }

                    var changedProperties = ModifiedItems[sender];

                    if (!changedProperties.Contains(e.PropertyName))
                    {
                        changedProperties.Add(e.PropertyName);
                    }
                }
            }

            // Always true, so the change itself is never blocked; this override only records it.
            return true;
        }

        #endregion Overrides
    }
}
