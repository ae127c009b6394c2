/*
 * Base view model for a window that can be shown in view and detached, with a lazily created
 * detach command. The InView and IsDetached setters raise a change notification and then call a
 * virtual hook with the new value, even when the value has not changed. The command can run only
 * when CanDetach is set and the window is not yet detached, and what detaching does is left to
 * OnDetachCommand.
 */
using SkinInterfaces;
using System.Windows.Input;

namespace SharedLib.ViewModels
{
	public abstract class WindowViewModel : ValidatingViewModel
	{
		#region Fields...

		private bool inView;
		private bool isDetached;
		private bool canDetach;
		private ICommand detachCommand;

		#endregion //Fields

		#region Methods...

		protected virtual void OnInViewChanged(bool inView)
		{

		}

		protected virtual void OnDetachedChanged(bool isDetached)
		{

		}

		#endregion //Methods

		#region Commands...

		public ICommand DetachCommand
		{
			get
			{
				if (detachCommand == null)
				{
					detachCommand = new SimpleCommand()
					{
						CanExecuteDelegate = x => OnCanDetachCommand(x),
						ExecuteDelegate = x => OnDetachCommand(x)
					};
				}

				return detachCommand;
			}
		}

		#endregion //Commands

		#region Constructors...

		protected WindowViewModel() : base()
		{
		}
		#endregion //Constructors

		#region Properties...

		public bool InView
		{
			get
			{
				return inView;
			}
			set
			{
				inView = value;
				RaisePropertyChanged(nameof(InView));
				OnInViewChanged(value);
			}
		}

		public bool IsDetached
		{
			get
			{
				return isDetached;
			}
			protected set
			{
				isDetached = value;
				RaisePropertyChanged(nameof(IsDetached));
				OnDetachedChanged(value);
			}
		}

		public bool CanDetach
		{
			get
			{
				return canDetach;
			}
			protected set
			{
				// No change notification is raised here, so controls bound to CanDetach are not
				// notified when it changes.
				canDetach = value;
			}
		}

		protected virtual bool OnCanDetachCommand(object parameter)
		{
			// With CanDetach true and IsDetached false this gives true; once IsDetached is set, it
			// gives false until IsDetached is cleared again.
			return CanDetach && !IsDetached;
		}

		protected virtual void OnDetachCommand(object parameter)
		{

		}
		#endregion //Properties
	}
}
