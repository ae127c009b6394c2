/*
 * Generic base for list view models that adds list-editing commands on top of the selection
 * handling it inherits. Each command is built on first read of its property, pairing a virtual
 * can-execute predicate with a virtual handler. Subclasses change behaviour by overriding those
 * handlers, or by assigning another command where a setter exists. Add, remove, move and check
 * work on Items and SelectedItems. After a move, the new positions can be written back into
 * IDisplayOrder or IUseOrder items. OnResetCommands re-queries most commands, and the move
 * handlers call ResetCommands so MoveUp and MoveDown follow the item's new position.
 */
using CoreLib;
using SkinInterfaces;
using NetLib;
using SharedLib.Views;
using SharedLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharedLib.ViewModels
{
    /// <summary>
    /// Base für ViewModels mit einer Liste und einer Auswahl
    /// durch den Anwender (IsSelected).
    /// </summary>
    public abstract class ItemsListViewModelBaseOfType<TItemType, TView> : SelectViewModelBaseOfType<TItemType, TView>
        where TView : IView
    {
        #region private fields
        /// <summary>
        /// Backing field for ItemTypes; it stays null until the property is first read.
        /// </summary>
        Dictionary<Enum, string> itemTypes;
        /// <summary>
        /// Backing fields for the commands. Each is filled by its property getter on first access,
        /// or replaced through the setter where one exists.
        /// </summary>
        IExecutionChangedAwareCommand addCommand;
        IExecutionChangedAwareCommand editCommand;
        IExecutionChangedAwareCommand removeCommand;
        IExecutionChangedAwareCommand deleteCommand;
        IExecutionChangedAwareCommand moveDownCommand;
        IExecutionChangedAwareCommand moveUpCommand;
        IExecutionChangedAwareCommand selectNextCommand;
        IExecutionChangedAwareCommand selectPreviousCommand;
        IExecutionChangedAwareCommand cancelCommand;
        IExecutionChangedAwareCommand acceptCommand;
        IExecutionChangedAwareCommand duplicateCommand;
        IExecutionChangedAwareCommand checkItemCommand;
        IExecutionChangedAwareCommand clearCommand;
        IExecutionChangedAwareCommand saveCommand;
        IExecutionChangedAwareCommand setDefaultCommand;
        IExecutionChangedAwareCommand showDeletedCommand;
        /// <summary>
        /// Switches read by OnAddCommand, UpdateOrderIfReqired and OnShowDeletedCommand
        /// respectively; all start false.
        /// </summary>
        bool isValidatingNewItems;
        bool isUpdatingItemOrder;
        bool isShowingDeleted;
        #endregion

        /// <summary>
        /// Passes the view on to the selection base class.
        /// </summary>
        public ItemsListViewModelBaseOfType(TView view)
            : base(view)
        {
        }

        public ItemsListViewModelBaseOfType()
        {
        }

        #region public properties

        #region BindProperty: bool AddCommand
        /// <summary>
        /// Builds the command from OnCanAddCommand and OnAddCommand on first read. Assigning
        /// through the setter replaces it via SetProperty. The command properties below follow the
        /// same create-on-first-read pattern.
        /// </summary>
        [IgnorePropertyModification]
        virtual public IExecutionChangedAwareCommand AddCommand
        {
            get
            {
                if (this.addCommand == null)
                {
                    this.addCommand = new ClaimAwareCommand<object, object>(this.OnCanAddCommand, this.OnAddCommand);
                }
                return this.addCommand;
            }

            set
            {
                this.SetProperty(ref this.addCommand, value, nameof(AddCommand));
            }
        }
        #endregion

        #region BindProperty: bool EditCommandEnabled
        [IgnorePropertyModification]
        virtual public IExecutionChangedAwareCommand EditCommand
        {
            get
            {
                if (this.editCommand == null)
                {
                    this.editCommand = new ClaimAwareCommand<object, object>(this.OnCanEditCommand, this.OnEditCommand);
                }
                return this.editCommand;
            }

            set
            {
                this.SetProperty(ref this.editCommand, value, nameof(EditCommand));
            }
        }
        #endregion

        #region BindProperty: bool RemoveCommand
        [IgnorePropertyModification]
        virtual public IExecutionChangedAwareCommand RemoveCommand
        {
            get
            {
                if (this.removeCommand == null)
                {
                    this.removeCommand = new ClaimAwareCommand<object, object>(this.OnCanRemoveCommand, this.OnRemoveCommand);
                }
                return this.removeCommand;
            }

            set
            {
                this.SetProperty(ref this.removeCommand, value, nameof(RemoveCommand));
            }
        }
        #endregion

        #region BindProperty: bool DeleteCommand

        [IgnorePropertyModification]
        virtual public IExecutionChangedAwareCommand DeleteCommand
        {
            get
            {
                if (this.deleteCommand == null)
                {
                    this.deleteCommand = new ClaimAwareCommand<object, object>(this.OnCanDeleteCommand, this.OnDeleteCommand);

                }
                return this.deleteCommand;
            }

            set
            {
                this.SetProperty(ref this.deleteCommand, value, nameof(DeleteCommand));
            }
        }

        #endregion

        #region BindProperty: bool MoveUpCommand
        [IgnorePropertyModification]
        virtual public IExecutionChangedAwareCommand MoveUpCommand
        {
            get
            {
                if (this.moveUpCommand == null)
                {
                    this.moveUpCommand = new ClaimAwareCommand<object, object>(this.OnCanMoveUpCommand, this.OnMoveUpCommand);
                }
                return this.moveUpCommand;
            }

            set
            {
                this.SetProperty(ref this.moveUpCommand, value, nameof(MoveUpCommand));
            }
        }

        #endregion

        #region BindProperty: bool MoveDownCommand
        [IgnorePropertyModification]
        virtual public IExecutionChangedAwareCommand MoveDownCommand
        {
            get
            {
                if (this.moveDownCommand == null)
                {

                    this.moveDownCommand = new ClaimAwareCommand<object, object>(this.OnCanMoveDownCommand, this.OnMoveDownCommand);
                }
                return this.moveDownCommand;
            }

            set
            {
                this.SetProperty(ref this.moveDownCommand, value, nameof(MoveDownCommand));
            }
        }

        #endregion

        #region BindProperty: bool SelectNextCommand

        [IgnorePropertyModification]
        virtual public IExecutionChangedAwareCommand SelectNextCommand
        {
            get
            {
                if (this.selectNextCommand == null)
                {
                    this.selectNextCommand = new ClaimAwareCommand<object, object>(this.OnCanSelectNextCommand, this.OnSelectNextCommand);
                }
                return this.selectNextCommand;
            }

            set
            {
                this.SetProperty(ref this.selectNextCommand, value, nameof(SelectNextCommand));
            }
        }
        #endregion

        #region BindProperty: bool SelectPreviousCommand

        [IgnorePropertyModification]
        virtual public IExecutionChangedAwareCommand SelectPreviousCommand
        {
            get
            {
                if (this.selectPreviousCommand == null)
                {
                    this.selectPreviousCommand = new ClaimAwareCommand<object, object>(this.OnCanSelectPreviousCommand, this.OnSelectPreviousCommand);
                }
                return this.selectPreviousCommand;
            }

            set
            {
                this.SetProperty(ref this.selectPreviousCommand, value, nameof(SelectPreviousCommand));
            }
        }
        #endregion

        #region BindProperty: bool CancelCommand
        [IgnorePropertyModification]
        virtual public IExecutionChangedAwareCommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                {
                    this.cancelCommand = new ClaimAwareCommand<object, object>(this.OnCanCancelCommand, this.OnCancelCommand);
                }
                return this.cancelCommand;
            }

            set
            {
                this.SetProperty(ref this.cancelCommand, value, nameof(CancelCommand));
            }
        }
        #endregion

        #region BindProperty: bool AcceptCommand

        [IgnorePropertyModification]
        virtual public IExecutionChangedAwareCommand AcceptCommand
        {
            get
            {
                if (this.acceptCommand == null)
                {
                    this.acceptCommand = new ClaimAwareCommand<object, object>(this.OnCanAcceptCommand, this.OnAcceptCommand);
                }
                return this.acceptCommand;
            }

            set
            {
                this.SetProperty(ref this.acceptCommand, value, nameof(AcceptCommand));
            }
        }

        #endregion

        #region BindProperty: bool DuplicateCommand

        [IgnorePropertyModification]
        virtual public IExecutionChangedAwareCommand DuplicateCommand
        {
            get
            {
                if (this.duplicateCommand == null)
                {
                    this.duplicateCommand = new ClaimAwareCommand<object, object>(this.OnCanDuplicateCommand, this.OnDuplicateCommand);
                }
                return this.duplicateCommand;
            }

            set
            {
                this.SetProperty(ref this.duplicateCommand, value, nameof(DuplicateCommand));
            }
        }

        #endregion

        /// <summary>
        /// Unlike most commands here, undelete has no setter, so only overriding the property or
        /// its handlers changes it.
        /// </summary>
        IExecutionChangedAwareCommand undeleteCommand;
        [IgnorePropertyModification]
        virtual public IExecutionChangedAwareCommand UndeleteCommand
        {
            get
            {
                if (this.undeleteCommand == null)
                {
                    this.undeleteCommand = new ClaimAwareCommand<object, object>(this.OnCanUndelteCommand, this.OnUndeleteCommand);
                }
                return this.undeleteCommand;
            }
        }

        #region BindProperty: bool ClearCommand

        /// <summary>
        /// Clear and Save have no setter; they are changed only by overriding.
        /// </summary>
        [IgnorePropertyModification]
        virtual public IExecutionChangedAwareCommand ClearCommand
        {
            get
            {
                if (this.clearCommand == null)
                {
                    this.clearCommand = new ClaimAwareCommand<object, object>(this.OnCanClearCommand, this.OnClearCommand);
                }
                return this.clearCommand;
            }
        }

        #endregion

        #region BindProperty: bool SaveCommandEnabled
        [IgnorePropertyModification]
        virtual public IExecutionChangedAwareCommand SaveCommand
        {
            get
            {
                if (this.saveCommand == null)
                {
                    this.saveCommand = new ClaimAwareCommand<object, object>(this.OnCanSaveCommand, this.OnSaveCommand);
                }
                return this.saveCommand;
            }
        }
        #endregion

        #region BindProperty: bool CheckCommand

        /// <summary>
        /// CheckCommand has no setter and is not virtual, so subclasses change it only through
        /// OnCanCheckCommand and OnCheckCommand.
        /// </summary>
        [IgnorePropertyModification]
        public IExecutionChangedAwareCommand CheckCommand
        {
            get
            {
                if (this.checkItemCommand == null)
                {
                    this.checkItemCommand = new ClaimAwareCommand<object, object>(this.OnCanCheckCommand, this.OnCheckCommand);
                }
                return this.checkItemCommand;
            }
        }

        #endregion

        /// <summary>
        /// SetDefaultCommand and ShowDeletedCommand are built as SimpleCommand, unlike the other
        /// commands here, which use ClaimAwareCommand.
        /// </summary>
        [IgnorePropertyModification]
        virtual public IExecutionChangedAwareCommand SetDefaultCommand
        {
            get
            {
                if (this.setDefaultCommand == null)
                {
                    this.setDefaultCommand = new SimpleCommand<object, object>(this.OnCanSetDefaultCommand, this.OnSetDefaultCommand);
                }
                return this.setDefaultCommand;
            }

            set
            {
                this.SetProperty(ref this.setDefaultCommand, value, nameof(SetDefaultCommand));
            }
        }

        [IgnorePropertyModification]
        virtual public IExecutionChangedAwareCommand ShowDeletedCommand
        {
            get
            {
                if (this.showDeletedCommand == null)
                {
                    this.showDeletedCommand = new SimpleCommand<object, object>(this.OnCanShowDeletedCommand, this.OnShowDeletedCommand);
                }
                return this.showDeletedCommand;
            }

            set
            {
                this.SetProperty(ref this.showDeletedCommand, value, nameof(ShowDeletedCommand));
            }
        }

        /// <summary>
        /// Created empty on first read, so reading returns a dictionary even after the protected
        /// setter has stored null.
        /// </summary>
        [IgnorePropertyModification]
        virtual public Dictionary<Enum, string> ItemTypes
        {
            get
            {
                if (this.itemTypes == null)
                {
                    this.itemTypes = new Dictionary<Enum, string>();
                }
                return this.itemTypes;
            }
            protected set { this.SetProperty(ref this.itemTypes, value, nameof(ItemTypes)); }
        }
        /// <summary>
        /// When true, OnAddCommand validates each new item that implements IValidateViewModelBase
        /// right after it is added.
        /// </summary>
        [IgnorePropertyModification]
        public bool IsValidatingNewItems
        {
            get { return this.isValidatingNewItems; }
            set { this.SetProperty(ref this.isValidatingNewItems, value, nameof(IsValidatingNewItems)); }
        }

        /// <summary>
        /// When true, moving an item renumbers DisplayOrder and/or UseOrder of the items to their
        /// positions in Items.
        /// </summary>
        [IgnorePropertyModification]
        public bool IsUpdatingItemOrder
        {
            get { return this.isUpdatingItemOrder; }
            set { this.SetProperty(ref this.isUpdatingItemOrder, value, nameof(IsUpdatingItemOrder)); }
        }

        /// <summary>
        /// Flipped by OnShowDeletedCommand; changes go through SetProperty like the other flags.
        /// </summary>
        [IgnorePropertyModification]
        public bool IsShowingDeleted
        {
            get { return this.isShowingDeleted; }
            set { this.SetProperty(ref this.isShowingDeleted, value, nameof(IsShowingDeleted)); }
        }
        #endregion


        #region oncanexecute / onexecute handlers

        #region Add
        /// <summary>
        /// Handler für <see cref="AddCommand"/>.
        /// </summary>
        /// <param name="parameter">Steuer-Parameter des Commands.</param>
        protected virtual bool OnCanAddCommand(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Handler für <see cref="AddCommand"/>.
        /// Erzeugt einen neuen Eintrag, initialisiert ihn und fügt ihn der Liste hinzu.
        /// </summary>
        /// <param name="parameter">Steuer-Parameter des Commands.</param>
        protected virtual void OnAddCommand(object parameter)
        {
            // Order matters: the item is initialized before it joins the list, and validation runs
            // only once it is in the list. Items not implementing IValidateViewModelBase are never
            // validated here.
            TItemType newItem = this.OnCreateNew();
            this.OnInitializeNew(newItem);
            this.Add(newItem);
            if (IsValidatingNewItems)
            {
                if (newItem is IValidateViewModelBase validatable)
                {
                    validatable.Validate();
                }
            }
        }

        #endregion

        #region Edit

        protected virtual bool OnCanEditCommand(object parameter)
        {
            // Editing needs exactly one selected item.
            return this.IsSingleSelected;
        }

        /// <summary>
        /// Default implementation does nothing
        /// </summary>
        protected virtual void OnEditCommand(object parameter)
        {
        }
        #endregion

        #region Remove
        /// <summary>
        /// Handler für <see cref="RemoveCommand"/>.
        /// Ausführbar, wenn Einträge selektiert sind.
        /// </summary>
        /// <param name="parameter">Steuer-Parameter des Commands.</param>
        protected virtual bool OnCanRemoveCommand(object parameter)
        {
            return this.IsItemsSelected;
        }

        /// <summary>
        /// Handler für <see cref="RemoveCommand"/>.
        /// Entfernt alle selektierten Einträge.
        /// </summary>
        /// <param name="parameter">Steuer-Parameter des Commands.</param>
        protected virtual void OnRemoveCommand(object parameter)
        {
            // The selection is copied first, so the loop is not disturbed if Remove changes
            // SelectedItems.
            this.SelectedItems.ToList().ForEach(x => Remove(x));
        }
        #endregion

        #region Delete
        protected virtual bool OnCanDeleteCommand(object param)
        {
            return this.IsItemsSelected;
        }

        /// <summary>
        /// By default delete removes the selected items exactly like OnRemoveCommand.
        /// </summary>
        protected virtual void OnDeleteCommand(object param)
        {
            this.SelectedItems.ToList().ForEach(x => Remove(x));
        }
        #endregion

        #region Undelete

        /// <summary>
        /// Undelete, Cancel, Accept, Duplicate and Save are disabled by default and their handlers
        /// do nothing, so a subclass must override both sides to use them.
        /// </summary>
        protected virtual bool OnCanUndelteCommand(object param)
        {
            return false;
        }

        protected virtual void OnUndeleteCommand(object param)
        {
        }
        #endregion

        #region Move Up
        protected virtual bool OnCanMoveUpCommand(object parameter)
        {
            // Requires a single selected item that is not already first. For example, with three
            // items and the first one selected, MoveUp is disabled.
            return (this.SelectedItem != null && this.IsSingleSelected && !this.IsSelectedFirst);
        }

        protected virtual void OnMoveUpCommand(object parameter)
        {
            // The item is captured before the move, so the same reference is renumbered and handed
            // to OnItemMovedUp.
            TItemType item = this.SelectedItem;
            this.Items.MoveUp(item);
            // Renumbering runs before the hook, so OnItemMovedUp sees updated order values when
            // IsUpdatingItemOrder is set.
            UpdateOrderIfReqired(item);
            this.OnItemMovedUp(item);
            // Re-evaluates command availability; for example, an item moved to index 0 now
            // disables MoveUp.
            this.ResetCommands();
        }
        #endregion

        #region Move Down
        protected virtual bool OnCanMoveDownCommand(object parameter)
        {
            // Mirror of move up: needs a single selection that is not last, and runs the same
            // renumber, hook and reset steps in that order.
            return (this.SelectedItem != null && this.IsSingleSelected && !this.IsSelectedLast);
        }

        protected virtual void OnMoveDownCommand(object parameter)
        {
            TItemType item = this.SelectedItem;
            this.Items.MoveDown(item);
            UpdateOrderIfReqired(item);
            this.OnItemMovedDown(item);
            this.ResetCommands();
        }

        #endregion

        #region  Select Next
        /// <summary>
        /// Handler für <see cref="SelectNextCommand"/>.
        /// Ausführbar, wenn die Liste Einträge enthält.
        /// </summary>
        /// <param name="param">Steuer-Parameter des Commands.</param>
        protected virtual bool OnCanSelectNextCommand(object param)
        {
            // Next and previous are offered whenever the list has items; the inherited SelectNext
            // and SelectPrevious do the stepping.
            return this.HasItems;
        }

        /// <summary>
        /// Handler für <see cref="SelectNextCommand"/>.
        /// </summary>
        /// <param name="param">Steuer-Parameter des Commands.</param>
        protected virtual void OnSelectNextCommand(object param)
        {
            this.SelectNext();
        }
        #endregion

        #region  Select Previous
        /// <summary>
        /// Handler für <see cref="SelectPreviousCommand"/>.
        /// Ausführbar, wenn die Liste Einträge enthält.
        /// </summary>
        /// <param name="param">Steuer-Parameter des Commands.</param>
        protected virtual bool OnCanSelectPreviousCommand(object param)
        {
            return this.HasItems;
        }

        protected virtual void OnSelectPreviousCommand(object param)
        {
            this.SelectPrevious();
        }
        #endregion

        #region Cancel
        protected virtual bool OnCanCancelCommand(object parameter)
        {
            return false;
        }

        protected virtual void OnCancelCommand(object parameter)
        {
        }
        #endregion

        #region Accept
        protected virtual bool OnCanAcceptCommand(object parameter)
        {
            return false;
        }

        protected virtual void OnAcceptCommand(object parameter)
        {
        }
        #endregion

        #region Duplicate
        protected virtual bool OnCanDuplicateCommand(object parameter)
        {
            return false;
        }

        protected virtual void OnDuplicateCommand(object param)
        {
        }
        #endregion

        #region Clear
        /// <summary>
        /// Clearing is always allowed and delegates to the inherited Reset.
        /// </summary>
        protected virtual bool OnCanClearCommand(object param)
        {
            return true;
        }

        protected virtual void OnClearCommand(object param)
        {
            this.Reset();
        }
        #endregion

        #region Save
        protected virtual bool OnCanSaveCommand(object param)
        {
            return false;
        }

        protected virtual void OnSaveCommand(object param)
        {
        }
        #endregion

        #region Check
        protected virtual bool OnCanCheckCommand(object param)
        {
            return this.IsItemsSelected;
        }

        protected virtual void OnCheckCommand(object param)
        {
            // Keeps the ICheckable entries of ItemsView that are also in SelectedItems, in the
            // view's order.
            var selected = ItemsView.OfType<ICheckable>().Where(item => this.SelectedItems.Contains((TItemType)item)).ToList();
            // The last of these decides the new state, and every selected item gets its inverse.
            // For example, checked states true, false, true all become false. With no checkable
            // item selected, nothing changes.
            ICheckable lastItem = selected.LastOrDefault();
            if (lastItem != null)
            {
                bool checkState = !lastItem.IsChecked;
                selected.ForEach((ICheckable item) => item.IsChecked = checkState);
            }
        }
        #endregion

        #region SetDefault
        protected virtual bool OnCanSetDefaultCommand(object param)
        {
            // Setting a default needs exactly one selected item; the handler does nothing until
            // overridden.
            return IsSingleSelected;
        }

        protected virtual void OnSetDefaultCommand(object param)
        {
        }
        #endregion

        #region ShowDeleted

        protected virtual bool OnCanShowDeletedCommand(object param)
        {
            return true;
        }

        protected virtual void OnShowDeletedCommand(object param)
        {
            // Each execution flips the flag.
            this.IsShowingDeleted = !this.IsShowingDeleted;
        }
        #endregion


        #endregion

        #region protected functions

        /// <summary>
        /// Hooks called after a move, after any renumbering; both are empty by default.
        /// </summary>
        protected virtual void OnItemMovedUp(TItemType item)
        {

        }

        protected virtual void OnItemMovedDown(TItemType item)
        {

        }

        protected virtual TItemType OnCreateNew()
        {
            // Creates the item through its public parameterless constructor. Activator throws when
            // TItemType has none, so such types must override this.
            return Activator.CreateInstance<TItemType>();
        }

        /// <summary>
        /// Hook for filling a new item before it is added to the list; empty by default.
        /// </summary>
        protected virtual void OnInitializeNew(TItemType item)
        {

        }

        protected override void OnResetCommands()
        {
            // Calls the base first, then raises CanExecuteChanged on the list commands. Reading
            // the properties builds any command not created yet. SelectNext, SelectPrevious,
            // Clear, Save and ShowDeleted are not raised here.
            base.OnResetCommands();
            this.AcceptCommand?.RaiseCanExecuteChanged();
            this.AddCommand?.RaiseCanExecuteChanged();
            this.CancelCommand?.RaiseCanExecuteChanged();
            this.DuplicateCommand?.RaiseCanExecuteChanged();
            this.EditCommand?.RaiseCanExecuteChanged();
            this.MoveDownCommand?.RaiseCanExecuteChanged();
            this.MoveUpCommand?.RaiseCanExecuteChanged();
            this.RemoveCommand?.RaiseCanExecuteChanged();
            this.DeleteCommand?.RaiseCanExecuteChanged();
            this.UndeleteCommand?.RaiseCanExecuteChanged();
            this.CheckCommand?.RaiseCanExecuteChanged();
            this.SetDefaultCommand?.RaiseCanExecuteChanged();
        }
        #endregion

        private void UpdateOrderIfReqired(TItemType item)
        {
            if (item == null)
            {
                // A null item throws even when order updates are off, because this check comes
                // first.
                throw new ArgumentNullException(nameof(item));
            }
            if (!IsUpdatingItemOrder)
            {
                return;
            }
            // The moved item's interfaces choose which renumbering runs; an item implementing both
            // updates both orders.
            if (item is IDisplayOrder)
            {
                // Every IDisplayOrder item gets its zero-based index in Items. For example, after
                // the item at index 2 moves up, positions 0, 1 and 2 receive DisplayOrder 0, 1 and
                // 2.
                Items.OfType<IDisplayOrder>().ToList().ForEach(displayItem => displayItem.DisplayOrder = Items.IndexOf((TItemType)displayItem));
            }
            if (item is IUseOrder)
            {
                // Same renumbering, written to UseOrder.
                Items.OfType<IUseOrder>().ToList().ForEach(displayItem => displayItem.UseOrder = Items.IndexOf((TItemType)displayItem));
            }
        }
    }
}
