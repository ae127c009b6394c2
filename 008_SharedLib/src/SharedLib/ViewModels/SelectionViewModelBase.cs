/*
 * Keeps the selection state for a WPF Selector in a view model: a list of items, a filtered view
 * over it, a single SelectedItem and a SelectedItems collection. SelectorLoadCommand attaches the
 * Selector and subscribes to its SelectionChanged, and OnSelectionChanged then mirrors the
 * control's changes into SelectedItems. With ExistingOnly set, selections that are not in Items
 * are ignored. Lazy creation, Add, Remove and Clear run on UIDispatcher, so the collections and
 * view are created and changed on the UI thread. Derived classes customise behaviour through the
 * empty virtual hooks and OnFilter.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using SkinInterfaces;

namespace SharedLib.ViewModels
{
	public abstract class SelectionViewModelBase : WindowViewModel
	{
		#region Constructors...

		protected SelectionViewModelBase() : base()
		{
		}

		#endregion //Constructors

		#region Fields...

		private ICommand selectorLoadCommand;
		private ICommand selectionChangedCommand;
		protected ObservableCollection<object> selectedItems;
		protected IList items;
		protected object selectedItem;
		protected ICollectionView collectionView;
		protected Selector selector;
		/// <summary>
		/// Defaults to true, so any item not in Items is rejected until a derived class or binding
		/// turns this off.
		/// </summary>
		protected bool existingOnly = true;

		#endregion //Fields

		#region Commands...

		public ICommand SelectorLoadCommand
		{
			get
			{
				if (selectorLoadCommand == null)
				{
					selectorLoadCommand = new SimpleCommand()
					{
						CanExecuteDelegate = x => { return true; },
						ExecuteDelegate = x => { OnSelectorLoadCommand(x as EventToCommandArgs); }
					};
				}

				return selectorLoadCommand;
			}
		}

		public ICommand SelectionChangedCommand
		{
			get
			{
				if (selectionChangedCommand == null)
				{
					selectionChangedCommand = new SimpleCommand()
					{
						CanExecuteDelegate = x => { return true; },
						ExecuteDelegate = x => { OnSelectionChanged((x as EventToCommandArgs).Sender, (SelectionChangedEventArgs)(x as EventToCommandArgs).EventArgs); }
					};
				}

				return selectionChangedCommand;
			}
		}

		#endregion //Commands

		#region Properties...

		public ObservableCollection<object> SelectedItems
		{
			get
			{
				if (selectedItems == null)
				{
					// Creating the collection on the UI thread lets WPF bindings observe it
					// without cross-thread errors.
					Action action = new Action(() => { selectedItems = new ObservableCollection<object>(); });

					if (UIDispatcher.CheckAccess())
						action.Invoke();
					else
						UIDispatcher.Invoke(action);
				}

				return selectedItems;
			}
		}

		public object SelectedItem
		{
			get
			{
				return selectedItem;
			}
			set
			{
				// A null value skips the add, so setting null drops only the old item from
				// SelectedItems.
				if (value != null)
				{
					if (ExistingOnly)
					{
						// Returns silently, leaving selectedItem unchanged and raising no
						// notification.
						if (!Items.Contains(value))
							return;
					}

					if (!SelectedItems.Contains(value))
						SelectedItems.Add(value);
				}

				object old = selectedItem;

				// Swapping A for B leaves SelectedItems as {B} plus any other multi-selected
				// items; reassigning A keeps A.
				if (old != null && old != value && SelectedItems.Contains(old))
					SelectedItems.Remove(old);

				selectedItem = value;
				RaisePropertyChanged(nameof(SelectedItem));

				OnSelectedItemChangedCompleted(value, old);
			}
		}

		public virtual IList Items
		{
			get
			{
				if (items == null)
				{
					Action action = new Action(() => { items = new ObservableCollection<object>(); });

					if (UIDispatcher.CheckAccess())
						action.Invoke();
					else
						UIDispatcher.Invoke(action);
				}

				return items;
			}
			protected set
			{
				items = value;
				// Dropping the cached view makes ItemsView build a new default view, with the
				// filter, over the new list.
				collectionView = null;
				RaisePropertyChanged(nameof(Items));
				RaisePropertyChanged(nameof(ItemsView));
			}
		}

		public ICollectionView ItemsView
		{
			get
			{
				if (collectionView == null)
				{
					Action action = new Action(() =>
					{
						collectionView = CollectionViewSource.GetDefaultView(Items);
						// The filter is attached only when the view is first created, so OnFilter
						// changes apply after OnRefresh.
						collectionView.Filter = OnFilter;
					});

					if (UIDispatcher.CheckAccess())
						action.Invoke();
					else
						UIDispatcher.Invoke(action);
				}

				return collectionView;
			}
		}

		public Selector Selector
		{
			get
			{
				return selector;
			}
			protected set
			{
				selector = value;
				RaisePropertyChanged(nameof(Selector));
			}
		}

		public bool ExistingOnly
		{
			get
			{
				return existingOnly;
			}
			set
			{
				existingOnly = value;
				RaisePropertyChanged(nameof(ExistingOnly));
			}
		}

		public bool IsSingleSelected
		{
			get
			{
				// Counts SelectedItems, not SelectedItem, so a multi-selection sets
				// IsMultipleSelected.
				return SelectedItems.Count == 1;
			}
		}

		public bool IsMultipleSelected
		{
			get
			{
				return SelectedItems.Count > 1;
			}
		}

		#endregion //Properties

		#region Methods...

		public T SelectedOfType<T>()
		{
			// Throws InvalidCastException when the selected item is not a T.
			return (T)SelectedItem;
		}

		public T SelectorAs<T>() where T : Selector
		{
			return Selector as T;
		}

		public void Add(object item)
		{
			// Invoke blocks the caller until the UI thread has added the item and run OnItemAdded.
			UIDispatcher.Invoke(new Action(() =>
				{
					Items.Add(item);
					OnItemAdded(item);
				}));
		}

		public void Remove(object item)
		{
			UIDispatcher.Invoke(new Action(() =>
				{
					Items.Remove(item);
					OnItemRemoved(item);
				}));
		}

		public void Clear()
		{
			UIDispatcher.Invoke(new Action(() =>
				{
					OnClear();
				}));
		}

		protected void ClearSelection()
		{
			Action action = new Action(() =>
				{
					SelectedItems.Clear();
					// SelectedItems is already empty here, so the setter removes nothing and only
					// notifies.
					SelectedItem = null;

					if (Selector != null)
						Selector.SelectedItem = null;
				});

			if (UIDispatcher.CheckAccess())
				action.Invoke();
			else
				UIDispatcher.Invoke(action);
		}

		protected virtual void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			foreach (object item in e.AddedItems)
			{
				// Because | binds tighter than &&, an item is added when it is not yet selected
				// and either is in Items or ExistingOnly is false.
				if (!SelectedItems.Contains(item) && Items.Contains(item) | !ExistingOnly)
					SelectedItems.Add(item);
			}

			foreach (object item in e.RemovedItems)
			{
				if (SelectedItems.Contains(item))
					SelectedItems.Remove(item);
			}

			OnSelectionChangedCompleted(sender, e);
		}

		protected virtual void OnSelectionChangedCompleted(object sender, SelectionChangedEventArgs e)
		{

		}

		protected virtual void OnSelectedItemChangedCompleted(object newItem, object oldItem)
		{

		}

		protected virtual void OnSelectorLoadCommand(EventToCommandArgs e)
		{
			Selector selector = e.Sender as Selector;

			if (selector != null)
			{
				// Unhooking the previous Selector keeps a reloaded or replaced control from
				// calling OnSelectionChanged twice.
				if (Selector != null)
					Selector.SelectionChanged -= OnSelectionChanged;

				selector.SelectionChanged += OnSelectionChanged;
				Selector = selector;
				OnSelectorLoadCompleted(e.Sender, (RoutedEventArgs)e.EventArgs);
			}
		}

		protected virtual void OnSelectorLoadCompleted(object sender, RoutedEventArgs e)
		{

		}

		protected virtual void OnClear()
		{
			Items.Clear();
			ClearSelection();
		}

		protected virtual bool OnFilter(object obj)
		{
			return true;
		}

		protected virtual void OnItemAdded(object item)
		{

		}

		protected virtual void OnItemRemoved(object item)
		{

		}

		protected override void OnRefresh()
		{
			// Refresh re-runs OnFilter over every item in Items.
			ItemsView.Refresh();
		}

		#endregion //Methods
	}
}
