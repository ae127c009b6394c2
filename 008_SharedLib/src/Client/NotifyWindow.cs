using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Client
{
    /// <summary>
    /// How a notification window is shown.
    /// </summary>
    public class WindowShowParams
    {
        public WindowShowParams(string title)
        {
            Title = title;
        }

        public string Title { get; set; }
        public MessageBoxImage Icon { get; set; }
        public bool AllowDrag { get; set; }
        public bool TopMost { get; set; }
    }

    /// <summary>
    /// A notification window shown to the user, usable from any thread.
    /// </summary>
    public interface INotifyWindowViewModel
    {
        /// <summary>
        /// True once the window was closed, by the user or by Hide.
        /// </summary>
        bool WasClosed { get; }

        event EventHandler Closed;

        /// <summary>
        /// Shows the window modally over the owner window on the UI thread and returns at once.
        /// </summary>
        void ShowDialogAsync(IntPtr owner);

        void Hide();

        void HideAsync();
    }

    /// <summary>
    /// The client's notification window: the message under the icon and an OK button.
    /// </summary>
    public class NotifyWindowViewModel : INotifyWindowViewModel
    {
        private readonly string message;
        private readonly WindowShowParams showParams;
        private readonly Dispatcher dispatcher;
        private Window window;
        private volatile bool wasClosed;

        public NotifyWindowViewModel(string message, WindowShowParams showParams)
        {
            this.message = message;
            this.showParams = showParams;
            this.dispatcher = Application.Current.Dispatcher;
        }

        public bool WasClosed
        {
            get { return wasClosed; }
        }

        public event EventHandler Closed;

        public void ShowDialogAsync(IntPtr owner)
        {
            dispatcher.BeginInvoke(new Action(() => ShowDialog(owner)));
        }

        public void Hide()
        {
            dispatcher.Invoke(new Action(CloseWindow));
        }

        public void HideAsync()
        {
            dispatcher.BeginInvoke(new Action(CloseWindow));
        }

        private void ShowDialog(IntPtr owner)
        {
            Button ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (s, e) => window.Close();
            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            BitmapSource icon = GetIcon(showParams.Icon);
            if (icon != null)
                panel.Children.Add(new System.Windows.Controls.Image { Source = icon, Width = 32, Height = 32, HorizontalAlignment = HorizontalAlignment.Left });
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 400, Margin = new Thickness(0, 8, 0, 12) });
            panel.Children.Add(ok);
            window = new Window
            {
                Title = showParams.Title,
                Topmost = showParams.TopMost,
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = owner != IntPtr.Zero ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            };
            if (owner != IntPtr.Zero)
                new WindowInteropHelper(window).Owner = owner;
            if (showParams.AllowDrag)
                window.MouseLeftButtonDown += (s, e) => window.DragMove();
            window.Closed += OnWindowClosed;
            window.ShowDialog();
        }

        private void CloseWindow()
        {
            if (window != null && !wasClosed)
                window.Close();
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            wasClosed = true;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        private static BitmapSource GetIcon(MessageBoxImage image)
        {
            Icon icon;
            switch (image)
            {
                case MessageBoxImage.Error: icon = SystemIcons.Error; break;
                case MessageBoxImage.Question: icon = SystemIcons.Question; break;
                case MessageBoxImage.Warning: icon = SystemIcons.Warning; break;
                case MessageBoxImage.Information: icon = SystemIcons.Information; break;
                default: return null;
            }
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
