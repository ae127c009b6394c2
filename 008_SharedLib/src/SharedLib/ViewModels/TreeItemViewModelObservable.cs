/*
 * Holds one node of a checkable tree whose children sit in an observable collection, shown through
 * a filtered list view. It keeps a three-state check: a definite value flows down to all
 * descendants, and each parent recomputes itself from its children, becoming null when they
 * differ. Initialize on the root walks the tree and sets each child's Parent, which the upward
 * updates need. Replacing Children drops the cached view, so the next read of ChildrenView builds
 * one over the new collection, filtered by the overridable OnChildFilter.
 */
using SharedLib.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace SharedLib.ViewModels
{
	public class TreeItemViewModelObservable : ValidateViewModelBase<IView>, ITreeItemViewModelObservable, ITreeItemViewModel
	{
		protected string name;
		private bool isExpanded;
		private bool isSelected;
		private ITreeItemViewModel parent;
		private ObservableCollection<ITreeItemViewModelObservable> children;
		private ListCollectionView collectionView;
		private bool? isChecked = false;

		/// <summary>
		/// Passes a null view to the base view model.
		/// </summary>
		public TreeItemViewModelObservable(string name, bool isInitiallySelected) : base(null)
		{
			Name = name;
			IsInitiallySelected = isInitiallySelected;
		}

		public TreeItemViewModelObservable(string name, bool isInitiallySelected = false, List<TreeItemViewModelObservable> children = null) : this(name, isInitiallySelected)
		{
			// The given list is copied into a new observable collection. With null, Children is
			// instead created empty on first read.
			if (children != null)
			{
				Children = new ObservableCollection<ITreeItemViewModelObservable>(children);
			}
		}


		[IgnorePropertyModification]
		public ITreeItemViewModel Parent
		{
			get
			{
				return parent;
			}
			set
			{
				SetProperty(ref parent, value);
			}
		}


		[IgnorePropertyModification]
		public ObservableCollection<ITreeItemViewModelObservable> Children
		{
			get
			{
				if (children == null)
				{
					children = new ObservableCollection<ITreeItemViewModelObservable>();
				}

				return children;
			}
			set
			{
				SetProperty(ref children, value);
				// Clearing the cached view keeps ChildrenView from still showing the previous
				// collection.
				ChildrenView = null;
			}
		}

		[IgnorePropertyModification]
		public ListCollectionView ChildrenView
		{
			get
			{
				if (collectionView == null)
				{
					// The default view of an ObservableCollection is a ListCollectionView, so the
					// as-cast yields it. The filter is attached once, when the view is built.
					collectionView = CollectionViewSource.GetDefaultView(Children) as ListCollectionView;

					collectionView.Filter = OnChildFilter;
				}

				return collectionView;
			}
			set
			{
				SetProperty(ref collectionView, value);
			}
		}


		[IgnorePropertyModification]
		public bool IsInitiallySelected
		{
			get;
			private set;
		}


		[IgnorePropertyModification]
		public virtual string Name
		{
			get
			{
				return name;
			}
			set
			{
				SetProperty(ref name, value);
			}
		}
		
		[IgnorePropertyModification]
		public bool? IsChecked
		{
			get
			{
				return isChecked;
			}
			set
			{
				SetIsChecked(value, true, true);
			}
		}
	
		
		[IgnorePropertyModification]
		public bool IsExpanded
		{
			get
			{
				return isExpanded;
			}
			set
			{
				SetProperty(ref isExpanded, value);
			}
		}


		[IgnorePropertyModification]
		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				SetProperty(ref isSelected, value);
			}
		}

		public void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
		{
			if (value == isChecked)
			{
				return;
			}

			isChecked = value;

			if (updateChildren && isChecked.HasValue)
			{
				// Iterates a copied list, since ObservableCollection has no ForEach. Children get
				// updateParent false so none of them re-evaluates this node during the loop.
				Children.ToList().ForEach(c => c.SetIsChecked(isChecked, true, false));
			}

			if (updateParent && parent != null)
			{
				parent.VerifyCheckState();
			}

			RaisePropertyChanged(new PropertyChangedEventArgsEx("IsChecked", isChecked, null));
		}

		public void VerifyCheckState()
		{
			bool? state = null;
			// Children that are all equal give their common value, any difference gives null, and
			// no children leave null.
			for (int i = 0; i < Children.Count; i++)
			{
				bool? current = Children[i].IsChecked;
				if (i == 0)
				{
					state = current;
				}
				else if (state != current)
				{
					state = null;
					break;
				}
			}
			SetIsChecked(state, false, true);
		}

		public void Initialize()
		{
			foreach (ITreeItemViewModelObservable child in Children)
			{
				child.Parent = this;
				child.Initialize();
			}
		}
		
		protected virtual bool OnChildFilter(object item)
		{
			return true;
		}

		/// <summary>
		/// The cast is lazy, so each child is converted only when the sequence is enumerated.
		/// </summary>
		IEnumerable<ITreeItemViewModel> ITreeItemViewModel.Children => Children.Cast<ITreeItemViewModel>();

		ITreeItemViewModel ITreeItemViewModel.Parent
		{
			get
			{
				return Parent;
			}
			set
			{
				SetProperty(ref parent, value, "Parent");
			}
		}


		public override string ToString()
		{
			return $"Name={Name} Parent Name={(Parent == null ? "No Parent" : Parent.Name)}";
		}
	}
}
