/*
 * Base view model for an editable list. It exposes lazily created add, edit, remove, move, cancel,
 * accept and duplicate commands whose can-execute and execute steps go to virtual methods. Most
 * are disabled here and do nothing until overridden. Edit needs a selected item; remove needs at
 * least one selected item and deletes every selected item from Items. Both selection-change events
 * call ResetCommands, and ItemTypes is a map from enum values to strings that subclasses fill in
 * GetTypes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SkinInterfaces;

namespace SharedLib.ViewModels
{
	public abstract class ItemListViewModelBase : DialogViewModelBase
	{
		#region Fields...

		/// <summary>
		/// Stays null until ItemTypes is first read or assigned, so subclasses that use the field
		/// directly must handle null.
		/// </summary>
		protected Dictionary<Enum, string> itemTypes;
		protected ICommand addCommand;
		protected ICommand editCommand;
		protected ICommand removeCommand;
		protected ICommand moveDownCommand;
		protected ICommand moveUpCommand;
		protected ICommand cancelCommand;
		protected ICommand acceptCommand;
		protected ICommand duplicateCommand;

		#endregion //Fields

		public ItemListViewModelBase() : base()
		{
			// GetTypes is virtual and runs from this base constructor, so an override executes
			// before the subclass constructor body and must not rely on state that body sets.
			GetTypes();
		}

		#region Commands...

		public virtual ICommand AddCommand
		{
			get
			{
				if (addCommand == null)
				{
					addCommand = new SimpleCommand()
					{
						CanExecuteDelegate = x => OnCanAdd(x),
						ExecuteDelegate = x => OnAddCommand(x)
					};
				}

				return addCommand;
			}
		}

		public virtual ICommand EditCommand
		{
			get
			{
				if (editCommand == null)
				{
					editCommand = new SimpleCommand()
					{
						CanExecuteDelegate = x => OnCanEdit(x),
						ExecuteDelegate = x => OnEditCommand(x)
					};
				}

				return editCommand;
			}
		}

		public virtual ICommand RemoveCommand
		{
			get
			{
				if (removeCommand == null)
				{
					removeCommand = new SimpleCommand()
					{
						CanExecuteDelegate = x => OnCanRemove(x),
						ExecuteDelegate = x => OnRemoveCommand(x)
					};
				}

				return removeCommand;
			}
		}

		public virtual ICommand MoveUpCommand
		{
			get
			{
				if (moveUpCommand == null)
				{
					moveUpCommand = new SimpleCommand()
					{
						CanExecuteDelegate = x => OnCanMoveUp(x),
						ExecuteDelegate = x => OnMoveUpCommand(x)
					};
				}

				return moveUpCommand;
			}
		}

		public virtual ICommand MoveDownCommand
		{
			get
			{
				if (moveDownCommand == null)
				{
					moveDownCommand = new SimpleCommand()
					{
						CanExecuteDelegate = x => OnCanMoveDown(x),
						ExecuteDelegate = x => OnMoveDownCommand(x)
					};
				}

				return moveDownCommand;
			}
		}

		public virtual ICommand CancelCommand
		{
			get
			{
				if (cancelCommand == null)
				{
					cancelCommand = new SimpleCommand()
					{
						CanExecuteDelegate = x => OnCanCancel(x),
						ExecuteDelegate = x => OnCancelCommand(x)
					};
				}

				return cancelCommand;
			}
		}

		public virtual ICommand AcceptCommand
		{
			get
			{
				if (acceptCommand == null)
				{
					acceptCommand = new SimpleCommand()
					{
						CanExecuteDelegate = x => OnCanAccept(x),
						ExecuteDelegate = x => OnAcceptCommand(x)
					};
				}

				return acceptCommand;
			}
		}

		public virtual ICommand DuplicateCommand
		{
			get
			{
				if (duplicateCommand == null)
					duplicateCommand = new SimpleCommand<object, object>(OnCanDuplicate, OnDuplicateCommand);

				return duplicateCommand;
			}
		}
		#endregion //Commands

		#region Properties...

		public virtual Dictionary<Enum, string> ItemTypes
		{
			get
			{
				if (itemTypes == null)
				{
					itemTypes = new Dictionary<Enum, string>();
				}

				return itemTypes;
			}
			protected set
			{
				itemTypes = value;
			}
		}

		#endregion //Properties

		#region Methods...

		protected virtual void GetTypes()
		{
		}

		#region Command Implementation...

		protected virtual void OnAddCommand(object parameter)
		{
		}

		protected virtual bool OnCanAdd(object parameter)
		{
			return false;
		}

		protected virtual void OnEditCommand(object parameter)
		{
		}

		protected virtual bool OnCanEdit(object parameter)
		{
			return SelectedItem != null;
		}

		protected virtual void OnRemoveCommand(object parameter)
		{
			// The selection is copied first, so removing items from Items cannot disturb the loop
			// even if SelectedItems shrinks as a result; with three items selected, all three are
			// removed.
			foreach (object item in SelectedItems.ToArray())
				Items.Remove(item);
		}

		protected virtual bool OnCanRemove(object parameter)
		{
			return SelectedItems.Count > 0;
		}

		protected virtual void OnMoveUpCommand(object parameter)
		{
		}

		protected virtual bool OnCanMoveUp(object parameter)
		{
			return false;
		}

		protected virtual void OnMoveDownCommand(object parameter)
		{
		}

		protected virtual bool OnCanMoveDown(object parameter)
		{
			return false;
		}

		protected virtual void OnCancelCommand(object parameter)
		{
		}

		protected virtual bool OnCanCancel(object parameter)
		{
			return false;
		}

		protected virtual void OnAcceptCommand(object parameter)
		{
		}

		protected virtual bool OnCanAccept(object parameter)
		{
			return false;
		}

		protected virtual bool OnCanDuplicate(object parameter)
		{
			return false;
		}

		protected virtual void OnDuplicateCommand(object param)
		{
		}

		#endregion //Command Implementation

		#region Event Implementation...

		protected override void OnSelectedItemChangedCompleted(object newItem, object oldItem)
		{
			// Both selection paths reset the commands, so the edit and remove availability is
			// evaluated again after each change.
			ResetCommands();
		}

		protected override void OnSelectionChangedCompleted(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			ResetCommands();
		}

		#endregion //Event Implementation

		#endregion //Methods
	}
}
