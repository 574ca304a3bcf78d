using System.Security.Cryptography;
using System.Text;

namespace DRALAVAN.Lib.Core
{
    /// <summary>
    /// Small shared helpers: random strings, Unix time and SHA-1.
    /// </summary>
    public static class GlobalHelper
    {
        private const string DEFAULT_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// Returns length random characters drawn from chars, or from letters and digits when chars
        /// is empty.
        /// </summary>
        public static string RandString(int length, string chars)
        {
            if (string.IsNullOrEmpty(chars))
            {
                chars = DEFAULT_CHARS;
            }
            return RandomNumberGenerator.GetString(chars, length);
        }

        /// <summary>
        /// Seconds since the Unix epoch, UTC.
        /// </summary>
        public static long GetUnixTimestamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Lowercase hex SHA-1 of the string's UTF-8 bytes.
        /// </summary>
        public static string sha1(string input)
        {
            return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(input)));
        }
    }
}
