/*
 * Wraps a closable window view in a dialog view model. The constructor fixes the window's size
 * limits, startup placement and owner, and routes its Loaded, Closing and Closed events to virtual
 * hooks that subclasses can override. Accept and Cancel commands are built on first read. Accept
 * is enabled only while the validation base reports the data valid, and both commands set the
 * window's dialog result before closing it. Show, hide, close and modal show each have an Async
 * variant that queues the call on the view's dispatcher, so a caller on another thread can use
 * them.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Threading;

using SkinInterfaces;

namespace SharedLib.ViewModels
{
    /// <summary>
    /// TView must be a closable view because the constructor sets window properties on it and
    /// subscribes to its window events. The view is reached afterwards through ViewCore.
    /// </summary>
    public class DialogViewModelBase<TView> : ValidateViewModelBase<TView>
        where TView : SharedLib.Views.IClosableView
    {
        private string              title;
        private string              iconResource;
        private SimpleCommand<
            object,
            object>                 acceptCommand;
        private SimpleCommand<
            object,
            object>                 cancelCommand;

        public DialogViewModelBase(TView view) : base(view)
        {
            // Title starts as an empty string, so it is not null before a subclass sets it.
            Title = string.Empty;
            view.ResizeMode = ResizeMode.NoResize;
            view.ShowActivated = true;
            // Only the width is bounded, to between 250 and 800. The height is left to the view.
            view.MinWidth = 250;
            view.MaxWidth = 800;
            view.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Application.Current can be null outside a running application, and WPF throws when
            // the owner cannot own this window, for example when it is this window itself. Any
            // failure is swallowed, so the dialog is still built, just without an owner.
            try
            {
                view.Owner = Application.Current?.MainWindow;
            }
            catch
            {
            }
            // These are subscribed once in the constructor, so the hooks below receive the events
            // of every show of this view.
            view.Closing += OnViewClosing;
            view.Closed += OnViewClosed;
            view.Loaded += OnViewLoaded;
        }

        [IgnorePropertyModification]
        public SimpleCommand<object, object> AcceptCommand
        {
            get
            {
                if(acceptCommand == null)
                {
                    acceptCommand = new SimpleCommand<object, object>(OnCanAcceptCommand, OnAcceptCommand);
                }
                return acceptCommand;
            }
        }
        [IgnorePropertyModification]
        public SimpleCommand<object, object> CancelCommand
        {
            get
            {
                if(cancelCommand == null)
                {
                    cancelCommand = new SimpleCommand<object, object>(OnCanCancelCommand, OnCancelCommand);
                }
                return cancelCommand;
            }
        }
        [IgnorePropertyModification]
        public string Title
        {
            get => title; set { SetProperty(ref title, value); }
        }
        [IgnorePropertyModification]
        public string IconResource
        {
            get => iconResource; protected set { SetProperty(ref iconResource, value); }
        }
        [IgnorePropertyModification]
        public Window Owner
        {
            get => ViewCore.Owner;
            set
            {
                ViewCore.Owner = value;
            }
        }
        /// <summary>
        /// InvokeAsync queues the call on the view's dispatcher thread, so it can be called from
        /// any thread. The returned operation can be awaited for completion.
        /// </summary>
        public virtual DispatcherOperation CloseAsync()
        {
            return ViewCore.Dispatcher.InvokeAsync(() => Close());
        }
        public virtual void Close()
        {
            ViewCore.Close();
        }
        /// <summary>
        /// The operation completes only after the modal dialog has closed, because ShowDialog does
        /// not return until then. Its result is the dialog result.
        /// </summary>
        public virtual DispatcherOperation<bool?> ShowDialogAsync()
        {
            return ViewCore.Dispatcher.InvokeAsync(() => ShowDialog());
        }
        public virtual bool? ShowDialog()
        {
            return ViewCore.ShowDialog();
        }
        public virtual DispatcherOperation HideAsync()
        {
            return ViewCore.Dispatcher.InvokeAsync(() => Hide());
        }
        public virtual void Hide()
        {
            ViewCore.Hide();
        }
        public virtual DispatcherOperation ShowAsync()
        {
            return ViewCore.Dispatcher.InvokeAsync(() => Show());
        }
        public void Show()
        {
            ViewCore.Show();
        }
        protected virtual bool OnCanCancelCommand(object parameter)
        {
            return true;
        }
        protected virtual void OnCancelCommand(object parameter)
        {
            // WPF throws InvalidOperationException when DialogResult is set on a window not opened
            // with ShowDialog. Catching it lets a modeless window still reach Close.
            try
            {
                ViewCore.DialogResult = false;
            }
            catch(InvalidOperationException)
            {
            }
            ViewCore.Close();
        }
        protected virtual bool OnCanAcceptCommand(object parameter)
        {
            // IsValid comes from the validation base, so Accept stays disabled while the data is
            // invalid.
            return IsValid;
        }
        protected virtual void OnAcceptCommand(object parameter)
        {
            try
            {
                ViewCore.DialogResult = true;
            }
            catch(InvalidOperationException)
            {
            }
            ViewCore.Close();
        }
        /// <summary>
        /// CanExecuteChanged makes bound controls query the can-execute hooks again, for example
        /// after validity changes. Reading the properties creates the commands if they do not exist
        /// yet.
        /// </summary>
        protected override void OnResetCommands()
        {
            base.OnResetCommands();
            CancelCommand?.RaiseCanExecuteChanged();
            AcceptCommand?.RaiseCanExecuteChanged();
        }
        protected virtual void OnViewLoaded(object sender, RoutedEventArgs e)
        {

        }
        protected virtual void OnViewClosing(object sender, CancelEventArgs e)
        {
        }
        protected virtual void OnViewClosed(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Re-centres the dialog only when it was set to start centred on its owner and an owner
        /// exists.
        /// </summary>
        protected virtual void OnReposition()
        {
            if(ViewCore.WindowStartupLocation == WindowStartupLocation.CenterOwner)
            {
                var owner = ViewCore.Owner;

                if(owner != null)
                {
                    // With a maximised owner the dialog is centred on the primary screen. For
                    // example, on a 1920×1080 screen a 400×300 dialog gets Left 760 and Top 390.
                    if(owner.WindowState == WindowState.Maximized)
                    {
                        var screenWidth = SystemParameters.PrimaryScreenWidth;
                        var screenHeight = SystemParameters.PrimaryScreenHeight;
                        var w = ViewCore.ActualWidth;
                        var h = ViewCore.ActualHeight;

                        ViewCore.Left = screenWidth / 2 - w / 2;
                        ViewCore.Top = screenHeight / 2 - h / 2;
                    }
                    else
                    {
                        // Uses the owner's Left, Top, Width and Height with the dialog's actual
                        // size. For example, owner Left 100 and Width 1000 with a dialog 400 wide
                        // give Left 100 + 600 / 2 = 400.
                        ViewCore.Left = owner.Left + (owner.Width - ViewCore.ActualWidth) / 2;
                        ViewCore.Top = owner.Top + (owner.Height - ViewCore.ActualHeight) / 2;
                    }
                }

            }

        }
    }
}
