using System.Windows.Forms;
using System.Windows.Media;

namespace GizmoShell
{
    /// <summary>
    /// An icon of the shell's notification area and its balloon tooltip.
    /// </summary>
    public interface IShellNotifyIcon
    {
        bool IsStandartToolTip { get; }
        ToolTipIcon ToolTipIcon { get; }
        ImageSource BaloonIcon { get; }
    }
}
