namespace SharedLib.Views
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// A view bound to its view model through the data context.
    /// </summary>
    public interface IView
    {
        object DataContext { get; set; }
    }

    /// <summary>
    /// A window view that dialog view models show, position and close (the members of <see cref="Window"/> they use).
    /// </summary>
    public interface IClosableView : IView
    {
        Dispatcher Dispatcher { get; }
        Window Owner { get; set; }
        ResizeMode ResizeMode { get; set; }
        WindowStartupLocation WindowStartupLocation { get; set; }
        bool ShowActivated { get; set; }
        bool? DialogResult { get; set; }
        double MinWidth { get; set; }
        double MaxWidth { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        double ActualWidth { get; }
        double ActualHeight { get; }
        double Left { get; set; }
        double Top { get; set; }

        event CancelEventHandler Closing;
        event EventHandler Closed;
        event RoutedEventHandler Loaded;

        void Show();
        bool? ShowDialog();
        void Hide();
        void Close();
    }
}
