/*
 * Keeps a list of items together with a filtered WPF view of it, the current selection and an
 * optional record of changes, for derived view models that show selectable collections. Every
 * addition and removal runs through AddInternal or RemoveInternal, which attach or detach item
 * event handlers, update the added, removed and modified sets, keep the selection in step and call
 * the OnAdded and OnRemoved hooks. The single SelectedItem and the SelectedItems collection are
 * kept together by the SelectedItem setter and by OnSelectionChanged, which takes selection events
 * from a view control. The items and SelectedItems collections share itemsLock for WPF collection
 * synchronization, so they can be changed from worker threads such as the one ResetAsync uses.
 * When IsTrackingModifications is on, OnPropertyChanging records which properties of this object
 * and of each item changed.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;
using SharedLib.Views;
using SkinInterfaces;

namespace SharedLib.ViewModels
{
    public abstract class SelectViewModelBaseOfType<TItemType, TView> : ValidateViewModelBase<TView>,
        ISelectViewModelOfType<TItemType>
        where TView : IView
    {
        /// <summary>
        /// Backing list, created lazily by the Items getter as an ObservableCollection, or replaced
        /// by the Items setter or SetItemSource.
        /// </summary>
        protected IList<TItemType> items;

        /// <summary>
        /// Cleared whenever the item list is replaced, so the ItemsView getter builds a new view
        /// over the current list.
        /// </summary>
        protected ICollectionView itemsView;

        /// <summary>
        /// One lock shared by items and selectedItems in BindingOperations synchronization and
        /// taken by every AccessCollection call here.
        /// </summary>
        protected object itemsLock = new object();

        protected ObservableCollection<TItemType> selectedItems;
        protected TItemType selectedItem;
        /// <summary>
        /// True by default, so SelectedItem and OnSelectionChanged only accept values that are
        /// present in Items.
        /// </summary>
        protected bool isSelectingContained = true;
        protected bool isEnumerating;

        IExecutionChangedAwareCommand resetSelectionCommand;

        /// <summary>
        /// Maps each changed item to the names of its changed properties; filled by
        /// OnPropertyChanging and emptied for an item when it is removed.
        /// </summary>
        private ConcurrentDictionary<object, HashSet<string>> modifiedItems;

        private HashSet<object> addedItems;

        private HashSet<object> removedItems;

        private HashSet<string> modifiedProperties;

        private bool isModificationTracking;

        public SelectViewModelBaseOfType(TView view) : base(view)
        {
        }

        public SelectViewModelBaseOfType()
        {
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public event EventHandler<SelectedChangeEventArgs<TItemType>> SelectedChanged;

        [IgnorePropertyModification]
        public ObservableCollection<TItemType> SelectedItems
        {
            get
            {
                if (selectedItems == null)
                {
                    selectedItems = new ObservableCollection<TItemType>();
                    BindingOperations.EnableCollectionSynchronization(selectedItems, itemsLock);
                }

                return selectedItems;
            }
        }
        
        [IgnorePropertyModification]
        public TItemType SelectedItem
        {
            get => selectedItem;
            // Example: Items {A,B}, A selected, SelectedItems {A}; setting B adds B and removes A,
            // leaving {B}. Setting C while C is not in Items and IsSelectingContained is true
            // returns at once and changes nothing. Setting null removes the old item and clears
            // the selection.
            set
            {
                if (value != null)
                {
                    if (IsSelectingContained && !Items.Contains(value))
                    {
                        return;
                    }

                    if (SelectedItems.Contains(value) == false)
                    {
                        SelectedItems.Add(value);
                    }
                }

                var lastSelectedItem = selectedItem;

                if (lastSelectedItem != null)
                {
                    // Equals is called on the old value, so this check works for a null new value
                    // as well.
                    if (lastSelectedItem.Equals(value) == false)
                    {
                        if (SelectedItems.Contains(lastSelectedItem))
                        {
                            SelectedItems.Remove(lastSelectedItem);
                        }
                    }
                }

                // The hook and the event come after the field is stored, so handlers read the new
                // value from SelectedItem.
                SetProperty(ref selectedItem, value);
                OnSelectedItemChangedCompleted(value, lastSelectedItem);
                SelectedChanged?.Invoke(this, new SelectedChangeEventArgs<TItemType>(value, lastSelectedItem));
            }
        }

        [IgnorePropertyModification]
        public virtual IList<TItemType> Items
        {
            get
            {
                if (items == null)
                {
                    items = new ObservableCollection<TItemType>();
                    BindingOperations.EnableCollectionSynchronization(items, itemsLock);
                }

                return items;
            }
            // Replaces the list. Reset runs while the old list is still in the field, so the old
            // items are removed and the selection is cleared first; then the new items are walked
            // only to attach handlers.
            set
            {
                var oldItems = items;
                if (oldItems != null)
                {
                    BindingOperations.DisableCollectionSynchronization(oldItems);
                }

                Reset();

                if (value != null)
                {
                    BindingOperations.EnableCollectionSynchronization(value, itemsLock);

                    foreach (var item in value)
                    {
                        // The per-item ResetCommands is also skipped; OnItemsCollectionChanged
                        // runs it once after the swap.
                        AddInternal(item, false, false, false, false);// WITHOUT notifying derived, WITHOUT countingAsAdded, and WITHOUT adding, because item already contained in the passed in collection
                    }
                }

                SetProperty(ref items, value);
                // Setting the view to null drops the view built over the old list; the next
                // ItemsView read builds one over the new list.
                SetProperty(ref itemsView, null, "ItemsView");
                OnItemsCollectionChanged(oldItems, value);
            }
        }

        [IgnorePropertyModification]
        public virtual ICollectionView ItemsView
        {
            get
            {
                if (itemsView == null)
                {
                    // ListCollectionView needs the non-generic IList, which ObservableCollection
                    // implements; the Filter delegate is OnFilter, so derived classes decide what
                    // the view shows.
                    itemsView = new ListCollectionView((IList)Items) { Filter = OnFilter };
                }

                return itemsView;
            }

            protected set => SetProperty(ref itemsView, value);
        }

        [IgnorePropertyModification]
        public ICollectionViewLiveShaping LiveShapingView => ItemsView as ICollectionViewLiveShaping;

        [IgnorePropertyModification]
        public INotifyCollectionChanged INotifyCollectionChanged => Items as INotifyCollectionChanged;

        /// <summary>
        /// Counts the items that pass the filter, not Items.Count.
        /// </summary>
        [IgnorePropertyModification]
        public int ItemsViewCount => ItemsView.Cast<TItemType>().Count();

        [IgnorePropertyModification]
        public bool IsSelectingContained
        {
            get => isSelectingContained;
            set => SetProperty(ref isSelectingContained, value);
        }

        [IgnorePropertyModification]
        public bool IsEnumerating
        {
            get => isEnumerating;
            set => SetProperty(ref isEnumerating, value);
        }

        [IgnorePropertyModification]
        public bool IsSingleSelected => SelectedItems.Count == 1;

        [IgnorePropertyModification]
        public bool IsMultipleSelected => SelectedItems.Count > 1;

        [IgnorePropertyModification]
        public bool IsItemsSelected => SelectedItems.Count > 0;

        [IgnorePropertyModification]
        public bool IsSelectedLast => SelectedItem != null && SelectedItem.Equals(Items.Last());

        [IgnorePropertyModification]
        public bool IsAllSelected => SelectedItems.Count == Items.Count;

        [IgnorePropertyModification]
        public bool IsSelectedFirst => SelectedItem != null && SelectedItem.Equals(Items.First());

        /// <summary>
        /// Example: Items {A,B,C} with B selected gives IndexOf 1, and 1 + 1 == 3 - 1, so true; it
        /// is true when the selection is one step before the last item.
        /// </summary>
        [IgnorePropertyModification]
        public bool IsNextLast => IsItemsSelected && Items.IndexOf(SelectedItem) + 1 == Items.Count - 1;

        [IgnorePropertyModification]
        public bool HasItems => Items.Count > 0;

        /// <summary>
        /// Created on first use; it can always execute and just clears the selection.
        /// </summary>
        [IgnorePropertyModification]
        public IExecutionChangedAwareCommand ResetSelectionCommand =>
            resetSelectionCommand ??
            (resetSelectionCommand = new SimpleCommand<object, object>(x => true, x => OnResetSelection()));


        /// <summary>
        /// Uses the given list itself as the item list. Unlike the Items setter, its items are not
        /// passed through AddInternal, so no item handlers are attached and no collection
        /// synchronization is turned on here.
        /// </summary>
        public void SetItemSource(IList<TItemType> source)
        {
            var oldItems = items;
            Reset();

            items = source ?? throw new ArgumentNullException(nameof(source));
            itemsView = null;

            RaisePropertyChanged(nameof(Items));
            RaisePropertyChanged(nameof(ItemsView));
            OnItemsCollectionChanged(oldItems, source);
        }

        /// <summary>
        /// Items are added through AddInternal with OnAdded suppressed, and ResetModifications then
        /// empties AddedItems, so the starting content does not count as a change.
        /// </summary>
        public void InitFrom(IEnumerable<TItemType> list)
        {
            if (list == null) throw new ArgumentNullException(nameof(list));

            Reset();
            list.ToList().ForEach(x => AddInternal(x, false));
            ResetModifications();

        }

        public virtual IList<T> SelectedItemsOfType<T>()
        {
            return SelectedItems.Cast<T>().ToList();
        }

        public virtual IList<T> ItemsOfType<T>()
        {
            return Items.Cast<T>().ToList();
        }

        public T ItemsCollectionAs<T>()
        {
            // Direct cast of the backing list; it throws InvalidCastException when the list is not
            // of type T.
            return (T)Items;
        }

        private bool isItemsPropertyTracking;


        public virtual void SelectFirstOrDefault()
        {
            // Read access under the collection lock; the first item that passes OnFilter is
            // chosen, and when none passes, default clears the selection.
            BindingOperations.AccessCollection(Items, () =>
            {
                SelectedItem = Items.FirstOrDefault(x => OnFilter(x));
            }, false);
        }

        public virtual void SelectLastOrDefault()
        {
            BindingOperations.AccessCollection(Items, () =>
            {
                SelectedItem = Items.LastOrDefault(x => OnFilter(x));
            }, false);
        }

        public virtual void SelectNext()
        {
            if (!IsSelectedLast)
            {
                // With nothing selected IndexOf returns -1 for a standard IList, so index + 1
                // selects the first item.
                BindingOperations.AccessCollection(Items, () =>
                {
                    var index = Items.IndexOf(SelectedItem);
                    if (index < Items.Count - 1)
                        SelectedItem = Items[index + 1];
                }, false);
            }
        }

        public virtual void SelectPrevious()
        {
            if (!IsSelectedFirst)
            {
                BindingOperations.AccessCollection(Items, () =>
                {
                    // With nothing selected the index is -1, so the guard leaves the selection
                    // unchanged.
                    var index = Items.IndexOf(SelectedItem);
                    if (index > 0)
                        SelectedItem = Items[index - 1];
                }, false);
            }
        }

        public TItemType Add(TItemType item)
        {
            // Null is rejected here and in AddInternal, so items never holds null through this
            // path.
            if (item == null) throw new ArgumentNullException(nameof(item));

            AddInternal(item);
            return item;
        }

        public void Remove(TItemType item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            RemoveInternal(item);
        }

        public void AddRange(IEnumerable<TItemType> list)
        {
            if (list == null) throw new ArgumentNullException(nameof(list));

            // The input is copied with ToList first, so a list that changes while items are added
            // cannot break the loop.
            list.ToList().ForEach(x => Add(x));
        }

        public void RemoveRange(IEnumerable<TItemType> list)
        {
            if (list == null) throw new ArgumentNullException(nameof(list));

            // Each item goes through RemoveInternal, so every removal updates tracking and the
            // selection one item at a time.
            list.ToList().ForEach(x => Remove(x));
        }


        public void Reset()
        {
            OnReset();
        }

        public Task ResetAsync()
        {
            // Runs OnReset on a thread-pool thread; itemsLock and AccessCollection are what let
            // bound views handle the changes made from that thread.
            return Task.Run(() => OnReset());
        }

        public void ResetSelection()
        {
            OnResetSelection();
        }

        #region Sorting of View Items

        /// <summary>
        ///     Exports a copy of the view items (NO reference) - can be sorted outside - BUT:
        ///     Sorted view items cannot processed/reimported
        /// </summary>
        /// <returns></returns>
        public List<TItemType> GetViewItems()
        {
            // The list is built from the view, so it holds only filtered items, in the view's
            // current sort order.
            return ItemsView.Cast<TItemType>().ToList();
        }

        #endregion

        public virtual void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Only events raised by the sender itself are handled, so selection events bubbling up
            // from nested selectors inside it are ignored.
            if (!(e.OriginalSource == sender))
            {
                return;
            }

            foreach (var item in e.AddedItems)
            {
                var iTyped = (TItemType)item;

                if (!SelectedItems.Contains(iTyped))
                {
                    // Items not in Items are still added when IsSelectingContained is false.
                    if (Items.Contains(iTyped) || isSelectingContained == false)
                    {
                        SelectedItems.Add(iTyped);
                    }
                }
            }

            foreach (var item in e.RemovedItems)
            {
                var iTyped = (TItemType)item;

                SelectedItems.Remove(iTyped);

                // Reference comparison here, whereas the SelectedItem setter and RemoveInternal
                // compare with Equals.
                if (ReferenceEquals(iTyped, SelectedItem))
                {
                    SelectedItem = default(TItemType);
                }
            }

            OnSelectionChangedCompleted(sender, e);

            SelectionChanged?.Invoke(sender, e);
        }

        protected virtual void OnSelectionChangedCompleted(object sender, SelectionChangedEventArgs e)
        {
            ResetCommands();
        }

        protected virtual void OnSelectedItemChangedCompleted(TItemType newItem, TItemType oldItem)
        {
            ResetCommands();
        }

        /// <summary>
        /// The flags let callers skip parts of the work: the Items setter turns off all of them,
        /// InitFrom turns off only OnAdded, and Add uses every step.
        /// </summary>
        protected virtual void AddInternal(TItemType item, bool notifyDerived = true, bool countAsAdded = true,
            bool addToInternal = true, bool resetCommands = true)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            if (IsTrackingModifications || IsItemsPropertyChangeTracking)
            {
                // A handler is attached when either tracking mode is on, so item property changes
                // reach OnItemPropertyChanged in both modes.
                AttachINotifyPropertyChange(item);
            }

            if (IsTrackingModifications)
            {
                AttachINotifyDataErrorInfo(item);

                // Adding an item that is already in AddedItems leaves the set unchanged.
                if (countAsAdded)
                {
                    if (AddedItems.Contains(item) == false)
                    {
                        AddedItems.Add(item);
                    }
                }
            }

            if (addToInternal)
            {
                AddToInternalCollection(item);
            }

            if (notifyDerived)
            {
                OnAdded(item);
            }

            if (resetCommands)
            {
                ResetCommands();
            }
        }

        /// <summary>
        /// Steps run in order: detach handlers, update tracking, clear the selection, remove from
        /// the list, notify the derived class, refresh commands.
        /// </summary>
        protected virtual void RemoveInternal(TItemType item, bool notifyDerived = true)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            if (IsTrackingModifications || IsItemsPropertyChangeTracking)
            {
                DetachINotifyPropertyChange(item);
            }

            if (IsTrackingModifications)
            {
                DetachINotifyDataErrorInfo(item);

                // Property changes recorded for the item are dropped, since a removed item is no
                // longer reported as modified.
                ModifiedItems.TryRemove(item, out _);

                // Example: an item added and then removed while tracking is on leaves AddedItems
                // and is not put in RemovedItems, so the net change is nothing; an item that was
                // there from the start is recorded as removed.
                if (AddedItems.Remove(item) == false)
                {
                    if (RemovedItems.Contains(item) == false)
                    {
                        RemovedItems.Add(item);
                    }
                }

                if (item is INotifyDataErrorInfo)
                {
                    // The errors of the removed item no longer count toward HasErrors, so
                    // listeners are told to check the errors again.
                    RaiseErrorsChanged(this, new DataErrorsChangedEventArgs(string.Empty));
                }
            }

            if (SelectedItem != null)
            {
                // The selection is cleared before the item leaves the list, so the SelectedItem
                // setter still sees a consistent state.
                if (SelectedItem.Equals(item))
                {
                    SelectedItem = default(TItemType);
                }
            }

            RemoveFromInternalCollection(item);

            if (notifyDerived)
            {
                OnRemoved(item);
            }

            ResetCommands();
        }

        protected virtual void RemoveFromInternalCollection(TItemType item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            // Write access under the collection lock, so the change is ordered with views reading
            // from other threads.
            BindingOperations.AccessCollection(Items, () =>
            {
                Items.Remove(item);
            }, true);
        }

        protected virtual void AddToInternalCollection(TItemType item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            BindingOperations.AccessCollection(Items, () =>
            {
                Items.Add(item);
            }, true);
        }

        protected virtual void OnResetSelection()
        {
            SelectedItems.Clear();
            // Setting SelectedItem to default also fires the SelectedChanged event.
            SelectedItem = default(TItemType);
        }

        /// <summary>
        /// Every item passes by default; derived classes override this to filter ItemsView and the
        /// SelectFirstOrDefault and SelectLastOrDefault choices.
        /// </summary>
        protected virtual bool OnFilter(object obj)
        {
            return true;
        }

        protected virtual void OnAdded(TItemType item)
        {
        }

        protected virtual void OnRemoved(TItemType item)
        {
        }

        protected virtual void OnItemsCollectionChanged(IList<TItemType> oldSource, IList<TItemType> newSource)
        {
            ResetCommands();
        }


        protected virtual void OnReset()
        {
            // Items are copied with ToList before removal because Remove changes the list;
            // removing through Remove detaches each item's handlers and calls OnRemoved, and Clear
            // then empties whatever is left.
            BindingOperations.AccessCollection(Items, () =>
            {
                Items.ToList().ForEach(x => Remove(x));
                Items.Clear();
            }, true);

            // The RemovedItems filled by the loop above are discarded here, so a reset leaves no
            // recorded changes.
            OnResetModifications();
            OnResetSelection();
        }

        #region Modifications related

        [IgnorePropertyModification]
        public bool IsTrackingModifications
        {
            get => isModificationTracking;
            // Changing the value in either direction empties all recorded changes; setting the
            // current value again keeps them.
            protected set
            {
                if (isModificationTracking != value)
                {
                    ResetModifications();
                }

                SetProperty(ref isModificationTracking, value);
            }
        }

        // After adding attaching NotifyPropertyChange to the items in the collection,
        // their changes should be tracked (without added or removed items, because they are already in the collection from the beginning).
        // - materials will be modified during the simulation, for example the saturation which will change the collection 
        // - this property ensure that the itemChange handler will be implement also if IsModificationTracking is turned off
        [IgnorePropertyModification]
        public bool IsItemsPropertyChangeTracking
        {
            get => isItemsPropertyTracking;
            set => SetProperty(ref isItemsPropertyTracking, value);
        }

        [IgnorePropertyModification]
        public HashSet<object> AddedItems => addedItems ?? (addedItems = new HashSet<object>());

        [IgnorePropertyModification]
        public HashSet<object> RemovedItems => removedItems ?? (removedItems = new HashSet<object>());

        [IgnorePropertyModification]
        public ConcurrentDictionary<object, HashSet<string>> ModifiedItems =>
            modifiedItems ?? (modifiedItems = new ConcurrentDictionary<object, HashSet<string>>());

        [IgnorePropertyModification]
        public HashSet<string> ModifiedProperties => modifiedProperties ?? (modifiedProperties = new HashSet<string>());

        /// <summary>
        /// True as soon as any one of the four records holds an entry.
        /// </summary>
        [IgnorePropertyModification]
        public virtual bool HasModifications =>
             ModifiedProperties.Count > 0 || ModifiedItems.Count > 0 || AddedItems.Count > 0 || RemovedItems.Count > 0;



        /// <summary>
        /// After adding attaching NotifyPropertyChange to the items in the collection,
        /// their changes should be tracked (without added or removed items, because they are already in the collection from the beginning).
        /// - materials will be modified during the simulation, for example the saturation which will change the collection
        /// - this property ensure that the itemChange handler will be implement also if IsModificationTracking is turned off 
        ///  IsItemsPropertyChangeTracking = true;
        ///  simulationModels.AttachINotifyPropertyChange();
        /// </summary>
        public void AttachINotifyPropertyChange()
        {
            // only allowed while IsTrackingModifications is turned off
            // to avoid a double subscription

            if (!IsItemsPropertyChangeTracking || IsTrackingModifications)
            {
                // Throws unless item property tracking is on and modification tracking is off,
                // because with modification tracking on AddInternal has already attached the
                // handler.
                throw new ArgumentException();
            }

            Items.ToList().ForEach(item =>
            {
                // Detaching first means a repeated call, or an item that already has the handler,
                // ends up with one subscription and not two.
                DetachINotifyPropertyChange(item);
                AttachINotifyPropertyChange(item);
            });
        }

        public void ResetModifications()
        {
            OnResetModifications();
        }

        public virtual IEnumerable<TItemType> GetModifiedNonAdded()
        {
            // Returns changed items that were not added under tracking, that is, items that were
            // in the list before and were then edited.
            return ModifiedItems.Keys.Where(x => !AddedItems.Contains(x)).OfType<TItemType>();

        }

        public virtual IEnumerable<TItemType> GetModified()
        {
            return ModifiedItems.Keys.OfType<TItemType>();
        }

        public virtual IEnumerable<TItemType> GetAdded()
        {
            return AddedItems.OfType<TItemType>();
        }

        public virtual IEnumerable<TItemType> GetRemoved()
        {
            return RemovedItems.OfType<TItemType>();
        }

        protected void AttachINotifyPropertyChange(object item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            // Items that do not implement INotifyPropertyChanged are skipped without error.
            if (item is INotifyPropertyChanged npc)
            {
                npc.PropertyChanged += OnItemPropertyChanged;
            }
        }

        protected void DetachINotifyPropertyChange(object item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            if (item is INotifyPropertyChanged npc)
            {
                npc.PropertyChanged -= OnItemPropertyChanged;
            }
        }

        protected void AttachINotifyDataErrorInfo(object item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            if (item is INotifyDataErrorInfo ni)
            {
                ni.ErrorsChanged += OnItemErrorsChanged;
            }
        }

        protected void DetachINotifyDataErrorInfo(object item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            if (item is INotifyDataErrorInfo ni)
            {
                ni.ErrorsChanged -= OnItemErrorsChanged;
            }
        }

        // only if modification tracking or item property change tracking is turned on
        protected virtual void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler can stay attached after both modes are turned off, so this check stops
            // forwarding in that case.
            if (!IsTrackingModifications && !IsItemsPropertyChangeTracking)
            {
                return;
            }

            // The event is passed on with this object's own RaisePropertyChanged, with the item as
            // sender; that is how item changes reach OnPropertyChanging and land in ModifiedItems.
            RaisePropertyChanged(sender, e as PropertyChangedEventArgsEx);
        }

        protected virtual void OnItemErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            // Item error changes are forwarded only while modification tracking is on, matching
            // IsValid and HasErrors below.
            if (!IsTrackingModifications)
            {
                return;
            }

            RaiseErrorsChanged(sender, e);
        }
        #endregion


        protected virtual void OnResetModifications()
        {
            ModifiedProperties.Clear();
            ModifiedItems.Clear();
            AddedItems.Clear();
            RemovedItems.Clear();
        }

        /// <summary>
        /// With tracking on, the object is valid only when the base check passes and no item that
        /// implements INotifyDataErrorInfo reports errors.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (IsTrackingModifications)
                {
                    // if valid, call items
                    return (base.IsValid)
                           && !Items.OfType<INotifyDataErrorInfo>().Any(x => x.HasErrors);
                }

                return base.IsValid;
            }
        }

        public override bool HasErrors
        {
            get
            {
                if (IsTrackingModifications)
                {
                    return base.HasErrors ||
                           Items.OfType<INotifyDataErrorInfo>().Any(x => x.HasErrors);
                }

                return base.HasErrors;
            }
        }

        protected override void OnRefresh()
        {
            // Runs OnFilter again and reapplies the view's sorting over the current items.
            ItemsView.Refresh();
        }


        // all properties are covered
        protected override bool OnPropertyChanging(object sender, PropertyChangedEventArgsEx e)
        {
            if (IsTrackingModifications)
            {
                if (!IsIgnoredProperty(sender, e.PropertyName))
                {
                    // A change raised by this object goes into ModifiedProperties; a change
                    // forwarded from an item goes under that item in ModifiedItems.
                    if (this == sender)
                    {
                        if (!ModifiedProperties.Contains(e.PropertyName))
                        {
                            ModifiedProperties.Add(e.PropertyName);
                        }
                    }
                    else
                    {
                        // Example: the first "Name" change of item X adds X with {"Name"}; a
                        // second "Name" change leaves the set as is, and a "Size" change makes it
                        // {"Name","Size"}.
                        if (!ModifiedItems.TryGetValue(sender, out var changedProperties))
                        {
                            // GetOrAdd returns the set already stored if another thread added X
                            // between the lookup and this call.
                            changedProperties = ModifiedItems.GetOrAdd(sender, new HashSet<string>());
                        }

                        if (!changedProperties.Contains(e.PropertyName))
                        {
                            changedProperties.Add(e.PropertyName);
                        }
                    }
                }
            }


            // The base class still handles every change, whether or not it was recorded here.
            return base.OnPropertyChanging(sender, e);
        }
    }
}
