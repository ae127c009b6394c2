/*
 * Base view model that shows WPF windows around a UserControl and keeps track of them. GetWindow
 * builds or reuses a window, sets its content, owner and DataContext, and wires the close
 * handlers. A modal window becomes the single CurrentDialogWindow, while a modeless one is added
 * to ChildWindows until it closes. Both kinds refuse to close while ValidationErrors is not empty,
 * then unhook their handlers and call virtual hooks that do nothing here. The close, mouse and key
 * commands are created lazily and forward to overridable handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SharedLib;
using SkinInterfaces;
using System.Windows.Forms.Integration;

namespace SharedLib.ViewModels
{
	public abstract class DialogViewModelBase : SelectionViewModelBase
	{
		#region Fields...

		private string title = string.Empty;
		private Window dialogWindow = null;
		private ICommand closeCurrentDialogCommand;
		private SimpleCommand<object, EventToCommandArgs> mouseDoubleClickCommand;
		private SimpleCommand<object, EventToCommandArgs> keyDownCommand;
		private SimpleCommand<object, EventToCommandArgs> keyUpCommand;
		private ObservableCollection<Window> openWindows;

		#endregion //Fields

		#region Commands...

		public virtual ICommand CloseCurrentDialogCommand
		{
			get
			{
				if (closeCurrentDialogCommand == null)
				{
					closeCurrentDialogCommand = new SimpleCommand()
					{
						CanExecuteDelegate = x => { return true; },
						ExecuteDelegate = x => { OnCloseDialogCommand(x); }
					};
				}

				return closeCurrentDialogCommand;
			}
		}

		public SimpleCommand<object, EventToCommandArgs> MouseDoubleClickCommand
		{
			get
			{
				if (mouseDoubleClickCommand == null)
					mouseDoubleClickCommand = new SimpleCommand<object, EventToCommandArgs>(x => true, x => OnMouseDoubleClick(x.Sender, x.EventArgs as MouseEventArgs));

				return mouseDoubleClickCommand;
			}
		}

		public SimpleCommand<object, EventToCommandArgs> KeyDownCommand
		{
			get
			{
				if (keyDownCommand == null)
					keyDownCommand = new SimpleCommand<object, EventToCommandArgs>(x => true, x => OnKeyDown(x.Sender, x.EventArgs as KeyEventArgs));

				return keyDownCommand;
			}
		}

		public SimpleCommand<object, EventToCommandArgs> KeyUpCommand
		{
			get
			{
				if (keyUpCommand == null)
					keyUpCommand = new SimpleCommand<object, EventToCommandArgs>(x => true, x => OnKeyUp(x.Sender, x.EventArgs as KeyEventArgs));

				return keyUpCommand;
			}
		}

		#endregion //Commands

		#region Properties...

		private Window CurrentDialogWindow
		{
			get
			{
				return dialogWindow;
			}
			set
			{
				dialogWindow = value;
				RaisePropertyChanged("DialogWindow");
			}
		}

		public DialogType CurrentDialogType { get; set; }

		public string Title
		{
			get
			{
				return title;
			}
			protected set
			{
				title = value;
				RaisePropertyChanged(nameof(Title));
			}
		}

		public ObservableCollection<Window> ChildWindows
		{
			get
			{
				if (openWindows == null)
				{
					openWindows = new ObservableCollection<Window>();
				}

				return openWindows;
			}
		}

		#endregion //Properties

		#region Methods...

		private void OnCloseDialogCommand(object param)
		{
			CloseCurrentDialog();
			// The dialog is asked to close first and the subclass hook runs afterwards, even if
			// that close was cancelled by validation errors.
			OnCloseCurrentDialogRequested();
		}

		protected virtual void OnKeyDown(object sender, KeyEventArgs e)
		{
		}

		protected virtual void OnKeyUp(object sender, KeyEventArgs e)
		{
		}

		protected virtual void OnMouseDoubleClick(object sender, MouseEventArgs e)
		{
		}

		protected virtual Window GetDialogWindow()
		{
			return new Window();
		}

		protected virtual void OnDialogWindowClosing(object sender, CancelEventArgs e)
		{
		}

		protected virtual void OnDialogWindowClosed(object sender, EventArgs e)
		{
		}

		protected virtual void OnWindowClosed(object sender, EventArgs e)
		{
		}

		protected virtual void OnWindowClosing(object sender, CancelEventArgs e)
		{
		}

		protected virtual void OnCloseCurrentDialogRequested()
		{
		}

		public bool? ShowDialog(UserControl content)
		{
			// Passing this as the context keeps the Basic dialog type; GetWindow would fall back
			// to this for a null context anyway.
			return ShowDialog(content, dataContext: this);
		}

		public bool? ShowDialog(UserControl content, DialogType dialogType = DialogType.Basic, object dataContext = null)
		{
			// The type is recorded before the window opens; ShowDialogWindow and ShowWindow called
			// directly leave it unchanged.
			this.CurrentDialogType = dialogType;

			return ShowDialogWindow(content, dataContext: dataContext);
		}

		public bool? ShowDialogWindow(UserControl content, Window window = null, bool owned = true, object dataContext = null)
		{
			// Blocks until the window closes and returns its DialogResult, which
			// CloseCurrentDialog sets.
			return GetWindow(window, content, owned, dialog: true, dataContext: dataContext).ShowDialog();
		}

		public Window ShowWindow(UserControl content, Window window = null, bool owned = false, object dataContext = null)
		{
			Window dialog = GetWindow(window, content, owned, dialog: false, dataContext: dataContext);
			dialog.Show();

			return dialog;
		}

		private Window GetWindow(Window window, UserControl content, bool owned = false, bool dialog = true, object dataContext = null)
		{
			if (window == null)
				window = GetDialogWindow();

			window.Content = content;

			// The main window cannot own itself, so when it is the window being shown, no Owner is
			// set.
			if (owned && window != Application.Current.MainWindow)
				window.Owner = Application.Current.MainWindow;

			// A null context means this view model itself becomes the window's DataContext.
			if (dataContext == null)
			{
				window.DataContext = this;
			}
			else
			{
				window.DataContext = dataContext;
			}

			// Lets the WPF window receive keyboard input correctly when it runs modelessly
			// alongside Windows Forms.
			ElementHost.EnableModelessKeyboardInterop(window);

			if (dialog)
			{
				// A new dialog replaces any earlier CurrentDialogWindow, so only the latest one
				// can be closed through CloseCurrentDialog.
				CurrentDialogWindow = window;
				window.Closing += OnDialogWindowClosingInternal;
				window.Closed += OnDialogWindowClosedInternal;
			}
			else
			{
				window.Closing += OnOwnedWindowClosingInternal;
				window.Closed += OnOwnedWindowClosedInternal;
				ChildWindows.Add(window);
			}

			return window;
		}

		protected void CloseCurrentDialog(bool result = false)
		{
			// Window properties may be touched only on the UI thread, so the work is marshalled
			// through the dispatcher.
			UIDispatcher.Invoke(new Action(() =>
				{
					if (CurrentDialogWindow != null)
					{
						// The DataContext is detached only when there are no validation errors.
						// Setting DialogResult then starts the close, which
						// OnDialogWindowClosingInternal cancels again while errors remain.
						if (ValidationErrors.Count == 0)
							CurrentDialogWindow.DataContext = null;
						CurrentDialogWindow.DialogResult = result;
					}
				}));
		}

		private void OnOwnedWindowClosingInternal(object sender, CancelEventArgs e)
		{
			// Any validation error cancels the close before the subclass hook runs, so the hook
			// sees e.Cancel already set and may change it.
			if (ValidationErrors.Count > 0)
			{
				e.Cancel = true;
			}

			OnWindowClosing(sender, e);
		}

		private void OnOwnedWindowClosedInternal(object sender, EventArgs e)
		{
			Window dialog = (Window)sender;

			if (ChildWindows.Contains(dialog))
			{
				ChildWindows.Remove(dialog);
			}

			// Unhooking lets the same window be passed to ShowWindow again without receiving each
			// handler twice.
			dialog.Closing -= OnOwnedWindowClosingInternal;
			dialog.Closed -= OnOwnedWindowClosedInternal;

			OnWindowClosed(sender, e);
		}

		private void OnDialogWindowClosingInternal(object sender, CancelEventArgs e)
		{
			if (ValidationErrors.Count > 0)
			{
				e.Cancel = true;
			}

			OnDialogWindowClosing(sender, e);
		}

		private void OnDialogWindowClosedInternal(object sender, EventArgs e)
		{
			Window dialog = (Window)sender;

			// GetWindow never adds modal windows to ChildWindows, so this removal only matters for
			// a window that was also shown modeless or added by a subclass.
			if (ChildWindows.Contains(dialog))
			{
				ChildWindows.Remove(dialog);
			}

			// The reference is cleared only if this window is still the current one, so an older
			// dialog closing does not drop a newer one.
			if (dialog == CurrentDialogWindow)
			{
				CurrentDialogWindow = null;
			}

			dialog.Closing -= OnDialogWindowClosingInternal;
			dialog.Closed -= OnDialogWindowClosedInternal;

			OnDialogWindowClosed(sender, e);
		}

		#endregion //Methods
	}
}
