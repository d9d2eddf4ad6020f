/*
 * An extension method that hashes a string's UTF-8 bytes with MD5 and returns the 16-byte digest
 * as 32 uppercase hex characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace Dalnovia.Common
{
    /// <summary>
    /// Encryption
    /// </summary>
    public static class Encryption
    {
        /// <summary>
        /// MD5
        /// </summary>
        /// <param name="NewChar"></param>
        /// <returns></returns>
        public static string MD5(this string NewChar)
        {
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                var val = md5.ComputeHash(Encoding.UTF8.GetBytes(NewChar));
                StringBuilder sb = new StringBuilder(32);
                for (int i = 0; i < val.Length; i++)
                    sb.Append(val[i].ToString("X").PadLeft(2, '0'));
                return sb.ToString();
            }
        }
    }
}
