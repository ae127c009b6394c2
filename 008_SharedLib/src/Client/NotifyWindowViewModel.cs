using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Client
{
    public interface INotifyWindowViewModel
    {
        bool WasClosed { get; }

        event EventHandler Closed;

        void ShowDialogAsync(IntPtr owner);
        void Hide();
        void HideAsync();
    }

    public class WindowShowParams
    {
        // Kept as a number: a field of a WPF type keeps the class from loading where WPF is missing.
        private int icon;

        public WindowShowParams(string title)
        {
            Title = title;
        }

        public string Title { get; private set; }
        public MessageBoxImage Icon
        {
            get { return (MessageBoxImage)icon; }
            set { icon = (int)value; }
        }

        public bool AllowDrag { get; set; }
        public bool TopMost { get; set; }
    }

    /// <summary>
    /// A notification window shown on a thread of its own.
    /// </summary>
    internal class NotifyWindowViewModel : INotifyWindowViewModel
    {
        private readonly string message;
        private readonly WindowShowParams parameters;
        private readonly ManualResetEventSlim shown = new ManualResetEventSlim(false);
        private Window window;

        public NotifyWindowViewModel(string message, WindowShowParams parameters)
        {
            this.message = message;
            this.parameters = parameters;
        }

        public bool WasClosed { get; private set; }

        public event EventHandler Closed;

        public void ShowDialogAsync(IntPtr owner)
        {
            var thread = new Thread(() =>
            {
                window = CreateWindow();
                if (owner != IntPtr.Zero)
                    new WindowInteropHelper(window).Owner = owner;
                window.Closed += OnClosed;
                shown.Set();
                window.ShowDialog();
                window.Dispatcher.InvokeShutdown();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Hide()
        {
            shown.Wait();
            window.Dispatcher.Invoke((Delegate)new Action(() => window.Close()));
        }

        public void HideAsync()
        {
            shown.Wait();
            window.Dispatcher.BeginInvoke(new Action(() => window.Close()));
        }

        private void OnClosed(object sender, EventArgs e)
        {
            WasClosed = true;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        private Window CreateWindow()
        {
            var content = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(16) };
            System.Drawing.Icon icon = GetIcon(parameters.Icon);
            if (icon != null)
            {
                var image = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                content.Children.Add(new Image { Source = image, Width = 32, Height = 32, Margin = new Thickness(0, 0, 12, 0) });
            }
            content.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 480 });

            var result = new Window
            {
                Title = parameters.Title,
                Topmost = parameters.TopMost,
                Content = content,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
            if (parameters.AllowDrag)
                result.MouseLeftButtonDown += (sender, e) => result.DragMove();
            return result;
        }

        private static System.Drawing.Icon GetIcon(MessageBoxImage image)
        {
            switch (image)
            {
                case MessageBoxImage.Information:
                    return System.Drawing.SystemIcons.Information;
                case MessageBoxImage.Warning:
                    return System.Drawing.SystemIcons.Warning;
                case MessageBoxImage.Error:
                    return System.Drawing.SystemIcons.Error;
                case MessageBoxImage.Question:
                    return System.Drawing.SystemIcons.Question;
                default:
                    return null;
            }
        }
    }
}
