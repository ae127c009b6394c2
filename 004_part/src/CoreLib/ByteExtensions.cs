namespace CoreLib
{
    using System.Text;

    public static class ByteExtensions
    {
        /// <summary>
        /// Converts the bytes to a hexadecimal string, in upper case when <paramref name="upperCase"/> is true.
        /// </summary>
        public static string ToHex(this byte[] bytes, bool upperCase)
        {
            var builder = new StringBuilder(bytes.Length * 2);
            var format = upperCase ? "X2" : "x2";
            foreach (var b in bytes)
                builder.Append(b.ToString(format));
            return builder.ToString();
        }
    }
}
