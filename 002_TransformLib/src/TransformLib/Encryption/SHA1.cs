namespace TransformLib.Encryption
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// This class contains methods to do the SHA-1 hash of a string.
    /// </summary>
    public static class SHA1
    {
        /// <summary>
        /// Computes the SHA-1 hash of the input string and encodes it to Base64
        /// </summary>
        /// <param name="inputString">input string</param>
        /// <returns>Base64-encoded SHA-1 hash of the input string</returns>
        public static string EncodeStringToBase64(string inputString)
        {
            // Empty or whitespace-only input is also rejected with ArgumentNullException, not only
            // null.
            if (string.IsNullOrWhiteSpace(inputString))
            {
                throw new ArgumentNullException(nameof(inputString));
            }
            // Hashes the UTF-16 little-endian bytes, so the result differs from a SHA-1 of the
            // same text in UTF-8.
            byte[] inputbytes = Encoding.Unicode.GetBytes(inputString);
            var inputbytesHashd = HashAlgorithm.Create("SHA1").ComputeHash(inputbytes);
            return Convert.ToBase64String(inputbytesHashd);
        }

        /// <summary>
        /// validate two SHA-1 (Base64-encoded) inputs
        /// </summary>
        /// <param name="inputString"> input string </param>
        /// <param name="inputEncodedString"> Base64-encoded SHA-1 hash to compare with</param>
        /// <returns>true if the hash of the input string matches the encoded string</returns>
        public static bool ValidateString(string inputString, string inputEncodedString)
        {
            if (string.IsNullOrWhiteSpace(inputString))
            {
                throw new ArgumentNullException(nameof(inputString));
            }
            if (string.IsNullOrWhiteSpace(inputEncodedString))
            {
                throw new ArgumentNullException(nameof(inputEncodedString));
            }
            // Ordinal, case-sensitive comparison of the Base64 text.
            return EncodeStringToBase64(inputString) == inputEncodedString;
        }
    }
}
