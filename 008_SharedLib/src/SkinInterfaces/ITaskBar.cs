using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SkinInterfaces
{
    public interface ITaskBar
    {
        Button StartButton { get; }
        ItemsControl NotificationTray { get; }
        ItemsControl TasksTray { get; }
    }

    public interface IControlBox
    {
        Button CloseButton { get; }
        Button MinimizeButton { get; }
        ToggleButton MaximizeButton { get; }
        ToggleButton SendToBackgroundButton { get; }
        Thumb DragThumb { get; }
    }
}
