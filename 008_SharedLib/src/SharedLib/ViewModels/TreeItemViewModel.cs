/*
 * Holds one node of a checkable tree with a three-state check. A true or false check on a node is
 * pushed down through all its descendants. Each parent then recomputes itself from its children,
 * becoming null when they disagree. Parent links stay empty until Initialize is called on the root
 * and walks the tree, so until then a change reaches no ancestor.
 */
using System.Collections.Generic;

namespace SharedLib.ViewModels
{
	public class TreeItemViewModel : PropertyChangedBase, ITreeItemViewModel
	{
		private string name;
		private bool isExpanded;
		private bool isSelected;
		private ITreeItemViewModel parent;
		private List<TreeItemViewModel> children;
		/// <summary>
		/// Starts unchecked; null stands for a mix of states among the children.
		/// </summary>
		private bool? isChecked = false;

		public TreeItemViewModel(string name, bool isInitiallySelected)
		{
			Name = name;
			IsInitiallySelected = isInitiallySelected;
		}

		public TreeItemViewModel(string name, bool isInitiallySelected = false, List<TreeItemViewModel> children = null) : this(name, isInitiallySelected)
		{
			Children = children;
		}


		[IgnorePropertyModification]
		public ITreeItemViewModel Parent
		{
			get
			{
				return parent;
			}
			protected set
			{
				SetProperty(ref parent, value);
			}
		}


		[IgnorePropertyModification]
		public List<TreeItemViewModel> Children
		{
			get
			{
				if (children == null)
				{
					children = new List<TreeItemViewModel>();
				}

				return children;
			}
			set
			{
				SetProperty(ref children, value);
			}
		}


		[IgnorePropertyModification]
		public bool IsInitiallySelected
		{
			get;
			private set;
		}


		[IgnorePropertyModification]
		public string Name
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

			// Only a definite value is pushed down. Children get updateParent false so none of
			// them re-evaluates this node in the middle of the loop.
			if (updateChildren && isChecked.HasValue)
			{
				Children.ForEach(c => c.SetIsChecked(isChecked, true, false));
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
			// With no children the loop does not run and state stays null. For example, children
			// true, true give true, while true, false give null.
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
			// Passing updateParent lets the recomputation climb toward the root. It stops early at
			// any ancestor whose value is unchanged, through the equality check at the top of
			// SetIsChecked.
			SetIsChecked(state, false, true);
		}

		public void Initialize()
		{
			foreach (TreeItemViewModel child in Children)
			{
				child.Parent = this;
				child.Initialize();
			}
		}

	
		IEnumerable<ITreeItemViewModel> ITreeItemViewModel.Children => Children;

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
	}
}
