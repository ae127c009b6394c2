using System;
using System.Text;

namespace CoreLib.Tools
{
    public static class RandomGenerator
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// Gets a string of the given length made of characters whose codes lie between min and max, both included.
        /// </summary>
        public static string RandomString(int length, int min, int max)
        {
            var builder = new StringBuilder(length);
            lock (random)
            {
                for (int i = 0; i < length; i++)
                    builder.Append((char)random.Next(min, max + 1));
            }
            return builder.ToString();
        }
    }
}
