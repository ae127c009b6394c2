using System.Windows;
using System.Windows.Controls;

namespace SkinInterfaces
{
    /// <summary>
    /// The skin's main window (a System.Windows.Window), exported with MEF under this contract.
    /// </summary>
    public interface IMainWindow
    {
    }

    /// <summary>
    /// A main window with background, desktop and foreground panels and a modal overlay.
    /// </summary>
    public interface IOverlayDisplayWindow
    {
        ItemsControl BackgroundPanel { get; }
        ItemsControl ForegroundPanel { get; }
        ItemsControl DesktopPanel { get; }
        bool IsOverlayShown { get; }
        void SetOverlay(UIElement content);
        void ClearOverlay();
    }
}
