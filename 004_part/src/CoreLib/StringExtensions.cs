namespace CoreLib
{
    using System;
    using System.Text;

    public static class StringExtensions
    {
        /// <summary>
        /// Replaces every occurrence of <paramref name="oldValue"/>, found with the given comparison, by <paramref name="newValue"/>.
        /// </summary>
        public static string Replace(this string self, string oldValue, string newValue, StringComparison comparisonType)
        {
            if (oldValue == null)
                throw new ArgumentNullException("oldValue");
            if (oldValue.Length == 0)
                throw new ArgumentException("String cannot be of zero length.", "oldValue");

            var builder = new StringBuilder(self.Length);
            var start = 0;
            int index;
            while ((index = self.IndexOf(oldValue, start, comparisonType)) >= 0)
            {
                builder.Append(self, start, index - start).Append(newValue);
                start = index + oldValue.Length;
            }
            return builder.Append(self, start, self.Length - start).ToString();
        }
    }
}
