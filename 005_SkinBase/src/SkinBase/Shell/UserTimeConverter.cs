/*
 * Formats a count of seconds, given as any value whose text parses as a double, as an
 * hours-and-minutes label, so that 5400 becomes "1h 30m"; null or unparsable input shows "∞".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SkinBase
{
    /// <summary>
    /// Formats the time from seconds to an hours and minutes format
    /// </summary>
    public class UserTimeConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                double timeInSeconds = 0;
                // value.ToString and TryParse use the thread's current culture, not the culture
                // argument.
                if (double.TryParse(value.ToString(), out timeInSeconds))
                {
                    TimeSpan t = TimeSpan.FromSeconds(timeInSeconds);
                    // Hours are TotalHours truncated and never roll over into days, so 90000 gives
                    // "25h 0m". A negative value prints its absolute parts after a minus sign, so
                    // -5400 gives "-1h 30m" and -30 gives "-0h 0m".
                    if (t.TotalSeconds < 0)
                    {
                        return string.Format("-{0}h {1}m", Math.Abs((int)t.TotalHours), Math.Abs(t.Minutes));
                    }
                    else
                    {
                        return string.Format("{0}h {1}m", Math.Abs((int)t.TotalHours), Math.Abs(t.Minutes));
                    }
                }
            }

            return "∞";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
