/*
 * Helpers for turning text into values and for showing enum values as a dictionary in WPF
 * bindings. The string extensions fall back to false or 0 instead of throwing. EnumConverter
 * builds a map from each enum value to its display text, leaving out fields that a
 * ServerSupportedAttribute marks as unsupported. SelectedEnumConverter then picks the entry of
 * that map whose key matches an integer, and converts a chosen entry back into its key.
 */
namespace ServerQueryLib
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows.Data;

    public static class Extensions
    {
        /// <summary>
        /// Null or empty text gives false, and bool.TryParse accepts true or false in any letter
        /// case; otherwise only the exact text "1" is true, so "0", "yes" or " 1" all give false.
        /// </summary>
        public static bool BoolParse(this string instance)
        {
            if (string.IsNullOrEmpty(instance)) return false;
            bool result;
            if (bool.TryParse(instance, out result)) return result;
            return instance == "1";
        }

        /// <summary>
        /// Null, empty, non-numeric or out-of-range text all give 0, so "-5" gives -5 but "12a" and
        /// "99999999999" give 0; a parsed 0 cannot be told apart from a failure.
        /// </summary>
        public static int IntParse(this string instance)
        {
            if (string.IsNullOrEmpty(instance)) return 0;
            int result;
            if (int.TryParse(instance, out result)) return result;
            return 0;
        }
    }

    public class ServerSupportedAttribute : Attribute
    {
        /// <summary>
        /// Starts false but the only constructor always sets it; EnumConverter drops an enum field
        /// whose attribute holds false here.
        /// </summary>
        protected bool mboolSupported = false;

        public override bool IsDefaultAttribute()
        {
            return base.IsDefaultAttribute();
        }

        public ServerSupportedAttribute(bool value)
        {
            this.mboolSupported = value;
        }

        public bool Supported { get { return mboolSupported; } }
    }

    public class EnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                Dictionary<object, string> dict = new Dictionary<object, string>();
                // The public static members of an enum type are its value fields; value must be
                // that enum's Type, and anything else fails a cast and makes the method return
                // null.
                foreach (FieldInfo fi in ((Type)value).GetMembers(BindingFlags.Public | BindingFlags.Static))
                {
                    bool supported = true;
                    // Only an attribute of exactly this type counts, and if several are present
                    // the last one read decides.
                    foreach (object o in fi.GetCustomAttributes(false))
                    {
                        if (o.GetType() == typeof(ServerSupportedAttribute))
                        {
                            supported = ((ServerSupportedAttribute)o).Supported;
                        }
                    }
                    if (!supported) continue;
                    System.ComponentModel.DescriptionAttribute[] da = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                    // The key is the boxed enum value and the text is the first
                    // DescriptionAttribute or else the field name; two names sharing one value
                    // make Add throw, so the whole result becomes null.
                    dict.Add(Enum.Parse((Type)value, fi.Name), da.Length > 0 ? da[0].Description : fi.Name);
                }
                return dict;
            }
            catch
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class SelectedEnumConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // values[0] is the current value as an int and values[1] the dictionary from
                // EnumConverter; each key is unboxed to int and compared, so index 2 selects the
                // entry whose enum value is 2, and no match or a wrong type gives null.
                int index = (int)values[0];
                Dictionary<object, string> dict = (Dictionary<object, string>)values[1];
                foreach (KeyValuePair<object, string> kvp in dict)
                {

                    if (((int)kvp.Key) == index) return kvp;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Hands back the enum value of the chosen entry as the single source value;
                // anything that is not such a pair yields null.
                return new object[] { ((KeyValuePair<object, string>)value).Key };
            }
            catch
            {
                return null;
            }
        }
    }
}
