/*
 * Chooses the image shown beside a shell notification icon's tooltip. A standard tooltip maps its
 * ToolTipIcon to one of three images packaged in the UIResources assembly, and any other tooltip
 * uses the icon's own BaloonIcon. Each call builds a new BitmapImage.
 */
using GizmoShell;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Media.Imaging;

namespace SkinBase
{
    public class ShellNotifyIconTooltipIconConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            object result = null;
            if (value is IShellNotifyIcon)
            {
                IShellNotifyIcon shellIcon = value as IShellNotifyIcon;
                if (shellIcon.IsStandartToolTip)
                {
                    switch (shellIcon.ToolTipIcon)
                    {
                        case ToolTipIcon.Error:
                            result = new BitmapImage(new Uri("pack://application:,,,/UIResources;Component/resources/icons/stop.png"));
                            break;
                        // None shares the Info image, so each of the four ToolTipIcon values gets
                        // an image.
                        case ToolTipIcon.None:
                        case ToolTipIcon.Info:
                            result = new BitmapImage(new Uri("pack://application:,,,/UIResources;Component/resources/icons/info.png"));
                            break;
                        case ToolTipIcon.Warning:
                            result = new BitmapImage(new Uri("pack://application:,,,/UIResources;Component/resources/icons/alert.png"));
                            break;
                    }
                }
                else
                {
                    result = shellIcon.BaloonIcon;
                }
            }
            // A value that is not an IShellNotifyIcon, or a custom tooltip with no BaloonIcon,
            // returns Binding.DoNothing, so the bound image keeps its current value.
            if (result == null)
            {
                return System.Windows.Data.Binding.DoNothing;
            }
            else
            {
                return result;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
