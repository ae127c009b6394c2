/*
 * A list-selection dialog view model. It adds a title, an icon resource and window-level show,
 * hide and close calls on top of the list base, and its constructor applies the same window
 * defaults as the general dialog base. Accept is enabled while the data is valid and closes the
 * window with a true dialog result. Cancel is always enabled and closes it with false.
 */
using System.Windows;

using SkinInterfaces;

using SharedLib.Views;

namespace SharedLib.ViewModels
{
    public class ItemListDialogSelectViewModelBase<TView> : ItemsListViewModelBase<TView>
        where TView : IClosableView
    {
        private string              title;
        private string              iconResource;

        public ItemListDialogSelectViewModelBase(TView view) : base(view)
        {
            Title = string.Empty;
            view.ShowActivated = true;
            view.MinWidth = 250;
            view.MaxWidth = 800;
            view.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Application.Current and MainWindow are used without a null check or catch, so
            // construction needs a running application whose main window can own this one.
            view.Owner = Application.Current.MainWindow;
        }

        public string Title
        {
            get => title; set => SetProperty(ref title, value);
        }
        public string IconResource { get => iconResource; protected set => SetProperty(ref iconResource, value); }
        public Window Owner
        {
            get => ViewCore.Owner;
            set
            {
                ViewCore.Owner = value;
            }
        }
        public virtual void Close()
        {
            ViewCore.Close();
        }
        public virtual bool? ShowDialog()
        {
            return ViewCore.ShowDialog();
        }
        public virtual void Hide()
        {
            ViewCore.Hide();
        }
        public void Show()
        {
            ViewCore.Show();
        }
        protected override bool OnCanCancelCommand(object parameter)
        {
            return true;
        }
        protected override void OnCancelCommand(object parameter)
        {
            // DialogResult is set without a catch here, so both Cancel and Accept expect the
            // window to have been opened with ShowDialog; WPF throws InvalidOperationException
            // otherwise.
            ViewCore.DialogResult = false;
            ViewCore.Close();
        }
        protected override bool OnCanAcceptCommand(object parameter)
        {
            return IsValid;
        }
        protected override void OnAcceptCommand(object parameter)
        {
            ViewCore.DialogResult = true;
            ViewCore.Close();
        }
    }
}
