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

        /// <summary>
        /// Compares the contents of two arrays.
        /// </summary>
        public static unsafe bool UnSafeEquals(this byte[] first, byte[] second)
        {
            if (first == second)
                return true;
            if (first == null || second == null || first.Length != second.Length)
                return false;
            fixed (byte* a = first, b = second)
            {
                for (var i = 0; i < first.Length; i++)
                    if (a[i] != b[i])
                        return false;
            }
            return true;
        }
    }
}
