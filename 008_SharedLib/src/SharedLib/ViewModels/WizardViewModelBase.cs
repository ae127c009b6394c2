namespace SharedLib.ViewModels
{
    using System.Collections;
    using System.Collections.ObjectModel;
    using SharedLib.Views;
    using SkinInterfaces;

    /// <summary>
    /// A wizard: its steps are the items, the selected item is the current step. Next validates the current step
    /// (and asks it whether it may be left) before moving on; previous moves back; accept and cancel end the wizard.
    /// </summary>
    public abstract class WizardViewModelBase<TView> : ValidateViewModelBase<TView>
        where TView : IView
    {
        private IList items;
        private object selectedItem;
        private bool isEnumerating;
        private SimpleCommand<object, object> moveNextCommand;
        private SimpleCommand<object, object> movePreviousCommand;
        private SimpleCommand<object, object> cancelCommand;
        private SimpleCommand<object, object> acceptCommand;

        protected WizardViewModelBase(TView view) : base(view)
        {
        }

        [IgnorePropertyModification]
        public IList Items
        {
            get { return items ?? (items = new ObservableCollection<object>()); }
            set
            {
                SetProperty(ref items, value);
                if (selectedItem != null && (items == null || !items.Contains(selectedItem)))
                    SelectedItem = null;
                ResetCommands();
            }
        }

        /// <summary>
        /// Gets or sets the current step; only a step among the items (or null) is taken.
        /// </summary>
        [IgnorePropertyModification]
        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (value != null && !Items.Contains(value))
                    return;

                if (SetProperty(ref selectedItem, value))
                {
                    RaisePropertyChanged(nameof(IsSelectedFirst));
                    RaisePropertyChanged(nameof(IsSelectedLast));
                    RaisePropertyChanged(nameof(IsNextLast));
                }
                ResetCommands();
            }
        }

        [IgnorePropertyModification]
        public bool IsEnumerating
        {
            get { return isEnumerating; }
            set
            {
                SetProperty(ref isEnumerating, value);
                ResetCommands();
            }
        }

        public bool IsSelectedFirst
        {
            get { return SelectedItem != null && Items.IndexOf(SelectedItem) == 0; }
        }

        public bool IsSelectedLast
        {
            get { return SelectedItem != null && Items.IndexOf(SelectedItem) == Items.Count - 1; }
        }

        /// <summary>
        /// Gets whether the step after the current one is the last.
        /// </summary>
        public bool IsNextLast
        {
            get { return SelectedItem != null && Items.IndexOf(SelectedItem) + 1 == Items.Count - 1; }
        }

        public SimpleCommand<object, object> MoveNextCommand
        {
            get { return moveNextCommand ?? (moveNextCommand = new SimpleCommand<object, object>(OnCanMoveNextCommand, OnMoveNextCommand)); }
        }

        public SimpleCommand<object, object> MovePreviousCommand
        {
            get { return movePreviousCommand ?? (movePreviousCommand = new SimpleCommand<object, object>(OnCanMovePreviousCommand, OnMovePreviousCommand)); }
        }

        public SimpleCommand<object, object> CancelCommand
        {
            get { return cancelCommand ?? (cancelCommand = new SimpleCommand<object, object>(OnCanCancelCommand, OnCancelCommand)); }
        }

        public SimpleCommand<object, object> AcceptCommand
        {
            get { return acceptCommand ?? (acceptCommand = new SimpleCommand<object, object>(OnCanAcceptCommand, OnAcceptCommand)); }
        }

        public void SelectFirstOrDefault()
        {
            SelectedItem = Items.Count > 0 ? Items[0] : null;
        }

        public void SelectNext()
        {
            var index = Items.IndexOf(SelectedItem);
            if (index < Items.Count - 1)
                SelectedItem = Items[index + 1];
        }

        public void SelectPrevious()
        {
            var index = Items.IndexOf(SelectedItem);
            if (index > 0)
                SelectedItem = Items[index - 1];
        }

        protected virtual bool OnCanMoveNextCommand(object parameter)
        {
            return !IsEnumerating && SelectedItem != null && !IsSelectedLast;
        }

        protected virtual async void OnMoveNextCommand(object parameter)
        {
            var step = SelectedItem as IValidateViewModelBase;
            try
            {
                IsEnumerating = true;
                if (step != null)
                {
                    step.Validate();
                    if (step.HasErrors)
                        return;

                    var switchValidate = step as IWizardSwitchValidate;
                    if (switchValidate != null && !await switchValidate.SwitchValidateAsync())
                        return;
                }
                SelectNext();
            }
            finally
            {
                IsEnumerating = false;
            }
        }

        protected virtual bool OnCanMovePreviousCommand(object parameter)
        {
            return !IsEnumerating && SelectedItem != null && !IsSelectedFirst;
        }

        protected virtual void OnMovePreviousCommand(object parameter)
        {
            SelectPrevious();
        }

        protected virtual bool OnCanCancelCommand(object parameter)
        {
            return !IsEnumerating;
        }

        protected abstract void OnCancelCommand(object parameter);

        protected virtual bool OnCanAcceptCommand(object parameter)
        {
            return IsSelectedLast && IsValid;
        }

        protected abstract void OnAcceptCommand(object parameter);

        protected override void OnResetCommands()
        {
            base.OnResetCommands();
            MoveNextCommand.RaiseCanExecuteChanged();
            MovePreviousCommand.RaiseCanExecuteChanged();
            CancelCommand.RaiseCanExecuteChanged();
            AcceptCommand.RaiseCanExecuteChanged();
        }
    }
}
