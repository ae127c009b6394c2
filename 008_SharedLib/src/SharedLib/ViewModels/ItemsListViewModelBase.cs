/*
 * Base for view models that present an editable list of items. It declares ten list commands (add,
 * edit, remove, delete, move up, move down, cancel, accept, duplicate, set default), each built on
 * first read from a pair of virtual can-execute and execute hooks. Subclasses override only the
 * hooks they need. The defaults leave add, cancel, accept and duplicate disabled, allow edit and
 * the moves only with a single selection, and make remove and delete take every selected item out
 * of the list. After a move, all commands are reset so each bound control re-evaluates its enabled
 * state against the item's new position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;

using CoreLib;
using SkinInterfaces;
using SharedLib.Views;

namespace SharedLib.ViewModels
{
    public abstract class ItemsListViewModelBase<TView> : SelectViewModelBase<TView>
        where TView : IView
    {
        /// <summary>
        /// Strings keyed by enum values that subclasses can fill. It stays null until first read,
        /// when the getter creates an empty dictionary, so readers never see null.
        /// </summary>
        private Dictionary<Enum, string> itemTypes;
        private SimpleCommand<object, object> addCommand;
        private SimpleCommand<object, object> editCommand;
        private SimpleCommand<object, object> removeCommand;
		private SimpleCommand<object, object> deleteCommand;
        private SimpleCommand<object, object> moveDownCommand;
        private SimpleCommand<object, object> moveUpCommand;
        private SimpleCommand<object, object> cancelCommand;
        private SimpleCommand<object, object> acceptCommand;
        private SimpleCommand<object, object> duplicateCommand;
        private SimpleCommand<object, object> setDefaultCommand;

        /// <summary>
        /// GetTypes is a virtual call made while this base constructor runs. It therefore executes
        /// before a subclass constructor body, and an override must not depend on anything that
        /// body sets.
        /// </summary>
        public ItemsListViewModelBase(TView view) : base(view)
        {
            GetTypes();
        }
        /// <summary>
        /// This constructor skips GetTypes, so ItemTypes stays empty unless a subclass fills it
        /// another way.
        /// </summary>
        public ItemsListViewModelBase()
        {
        }

        [IgnorePropertyModification]
        public virtual SimpleCommand<object, object> AddCommand
        {
            get
            {
                if(addCommand == null)
                {
                    addCommand = new SimpleCommand<object, object>(OnCanAddCommand, OnAddCommand);
                }
                return addCommand;
            }
            // The setter lets a subclass replace the command. Assigning null makes the next read
            // build a fresh default from the hooks again, and the same holds for every command
            // property below.
            set => SetProperty(ref addCommand, value);
        }
        [IgnorePropertyModification]
        public virtual SimpleCommand<object, object> EditCommand
        {
            get
            {
                if(editCommand == null)
                {
                    editCommand = new SimpleCommand<object, object>(OnCanEditCommand, OnEditCommand);
                }
                return editCommand;
            }
            set => SetProperty(ref editCommand, value);
        }
        [IgnorePropertyModification]
        public virtual SimpleCommand<object, object> RemoveCommand
        {
            get
            {
                if(removeCommand == null)
                {
                    removeCommand = new SimpleCommand<object, object>(OnCanRemoveCommand, OnRemoveCommand);
                }
                return removeCommand;
            }
            set => SetProperty(ref removeCommand, value);
        }
        [IgnorePropertyModification]
		public virtual SimpleCommand<object, object> DeleteCommand
		{
			get
			{
				if (deleteCommand == null)
				{
					deleteCommand = new SimpleCommand<object, object>(OnCanDeleteCommand, OnDeleteCommand);
				}
				return deleteCommand;
			}
			set => SetProperty(ref deleteCommand, value);
		}
        [IgnorePropertyModification]
        public virtual SimpleCommand<object, object> MoveUpCommand
        {
            get
            {
                if(moveUpCommand == null)
                {
                    moveUpCommand = new SimpleCommand<object, object>(OnCanMoveUpCommand, OnMoveUpCommand);
                }
                return moveUpCommand;
            }
            set => SetProperty(ref moveUpCommand, value);
        }
        [IgnorePropertyModification]
        public virtual SimpleCommand<object, object> MoveDownCommand
        {
            get
            {
                if(moveDownCommand == null)
                {
                    moveDownCommand = new SimpleCommand<object, object>(OnCanMoveDownCommand, OnMoveDownCommand);
                }
                return moveDownCommand;
            }
            set => SetProperty(ref moveDownCommand, value);
        }
        [IgnorePropertyModification]
        public virtual SimpleCommand<object, object> CancelCommand
        {
            get
            {
                if(cancelCommand == null)
                {
                    cancelCommand = new SimpleCommand<object, object>(OnCanCancelCommand, OnCancelCommand);
                }
                return cancelCommand;
            }
            set => SetProperty(ref cancelCommand, value);
        }
        [IgnorePropertyModification]
        public virtual SimpleCommand<object, object> AcceptCommand
        {
            get
            {
                if(acceptCommand == null)
                {
                    acceptCommand = new SimpleCommand<object, object>(OnCanAcceptCommand, OnAcceptCommand);
                }
                return acceptCommand;
            }
            set => SetProperty(ref acceptCommand, value);
        }
        [IgnorePropertyModification]
        public virtual SimpleCommand<object, object> DuplicateCommand
        {
            get
            {
                if(duplicateCommand == null)
                {
                    duplicateCommand = new SimpleCommand<object, object>(OnCanDuplicateCommand, OnDuplicateCommand);
                }
                return duplicateCommand;
            }
            set => SetProperty(ref duplicateCommand, value);
        }
        [IgnorePropertyModification]
        public virtual SimpleCommand<object, object> SetDefaultCommand
        {
            get
            {
                if(setDefaultCommand == null)
                {
                    setDefaultCommand = new SimpleCommand<object, object>(OnCanSetDefaultCommand, OnSetDefaultCommand);
                }
                return setDefaultCommand;
            }
            set => SetProperty(ref setDefaultCommand, value);
        }

        [IgnorePropertyModification]
        public virtual Dictionary<Enum, string> ItemTypes
        {
            get
            {
                if(itemTypes == null)
                {
                    itemTypes = new Dictionary<Enum, string>();
                }
                return itemTypes;
            }
            // Replacing the dictionary goes through SetProperty so that bindings to ItemTypes are
            // notified.
            protected set => SetProperty(ref itemTypes, value);
        }

        protected virtual void GetTypes()
        {
        }
        protected virtual bool OnCanAddCommand(object parameter)
        {
            return false;
        }
        protected virtual void OnAddCommand(object parameter)
        {
        }
        protected virtual bool OnCanEditCommand(object parameter)
        {
            // Edit needs exactly one selected item.
            return IsSingleSelected;
        }
        protected virtual void OnEditCommand(object parameter)
        {
        }

        protected virtual bool OnCanRemoveCommand(object parameter)
        {
            return IsItemsSelected;
        }
        protected virtual void OnRemoveCommand(object parameter)
        {
            // ToList takes a snapshot of the selection first, so the loop is unaffected if Remove
            // changes SelectedItems while items are taken out. Remove comes from the select base.
            SelectedItems.ToList().ForEach(x => Remove(x));
        }
        protected virtual bool OnCanDeleteCommand(object param)
        {
            return IsItemsSelected;
        }
		protected virtual void OnDeleteCommand(object param)
        {
			// By default Delete does exactly what Remove does. The two hooks are separate so a
			// subclass can give either one its own behaviour.
			SelectedItems.ToList().ForEach(x => Remove(x));
        }
        protected virtual bool OnCanMoveUpCommand(object parameter)
        {
            // With items A, B and C and A selected, IsSelectedFirst is true and Move Up is
            // disabled. With B selected, all three checks pass and it is enabled.
            return (SelectedItem != null) && (IsSingleSelected) && (!IsSelectedFirst);
        }
        protected virtual void OnMoveUpCommand(object parameter)
        {
            // ResetCommands runs after the move because whether the item is now first or last
            // decides which move commands are enabled. The hook then receives SelectedItem as read
            // after the move.
            Items.MoveUp(SelectedItem);
            ResetCommands();
            OnItemMovedUp(SelectedItem);
        }
        protected virtual bool OnCanMoveDownCommand(object parameter)
        {
            return (SelectedItem != null) && (IsSingleSelected) && (!IsSelectedLast);
        }
        protected virtual void OnMoveDownCommand(object parameter)
        {
            // Mirrors Move Up. If the item becomes last, the reset disables Move Down.
            Items.MoveDown(SelectedItem);
            ResetCommands();
            OnItemMovedDown(SelectedItem);
        }
        protected virtual bool OnCanCancelCommand(object parameter)
        {
            // Cancel and Accept are disabled here, so a list that is not a dialog shows them
            // inactive. The dialog subclass overrides both pairs.
            return false;
        }
        protected virtual void OnCancelCommand(object parameter)
        {
        }
        protected virtual bool OnCanAcceptCommand(object parameter)
        {
            return false;
        }
        protected virtual void OnAcceptCommand(object parameter)
        {
        }
        protected virtual bool OnCanDuplicateCommand(object parameter)
        {
            return false;
        }
        protected virtual void OnDuplicateCommand(object param)
        {
        }
        protected virtual void OnItemMovedUp(object item)
        {
        }
        protected virtual void OnItemMovedDown(object item)
        {
        }
        protected virtual bool OnCanSetDefaultCommand(object param)
        {
            // Unlike Edit, Set Default checks only that an item is selected, not that exactly one
            // is.
            return SelectedItem != null;
        }
        protected virtual void OnSetDefaultCommand(object param)
        {
        }
        /// <summary>
        /// Each property read here also builds any command not yet created, so after the first
        /// reset all ten commands exist and every bound control re-queries its can-execute hook.
        /// </summary>
        protected override void OnResetCommands()
        {
            base.OnResetCommands();
            AcceptCommand?.RaiseCanExecuteChanged();
            AddCommand?.RaiseCanExecuteChanged();
            CancelCommand?.RaiseCanExecuteChanged();
            DuplicateCommand?.RaiseCanExecuteChanged();
            EditCommand?.RaiseCanExecuteChanged();
            MoveDownCommand?.RaiseCanExecuteChanged();
            MoveUpCommand?.RaiseCanExecuteChanged();
            RemoveCommand?.RaiseCanExecuteChanged();
			DeleteCommand?.RaiseCanExecuteChanged();
            SetDefaultCommand?.RaiseCanExecuteChanged();
        }
    }
}
