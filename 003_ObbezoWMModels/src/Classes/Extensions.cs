using System.Security.Cryptography;
using System.Text;

namespace Obbezo.WM.Models.Classes
{
    public static class Extensions
    {

        /// <summary>
        /// Returns 32 uppercase hex characters; ASCII encoding turns non-ASCII characters into '?',
        /// so distinct inputs can hash the same.
        /// </summary>
        public static string CalculateMD5Hash(this string input)
        {
            // step 1, calculate MD5 hash from input
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Compares by reference, so equal value types boxed separately or equal strings in
        /// different instances are not found; returns -1 when absent.
        /// </summary>
        public static int IndexOf(this System.Collections.IEnumerable self, object obj)
        {
            int index = -1;
            System.Collections.IEnumerator enumerator = self.GetEnumerator();
            int i = 0;
            while (enumerator.MoveNext())
            {
                if (enumerator.Current == obj)
                {
                    index = i;
                    break;
                }
                i++;
            }
            return index;
        }

        /// <summary>
        /// Tests a string to see if it contains a filter string as a substring (Case Insensitive)
        /// </summary>
        /// <param name="filter">filter to test for</param>
        /// <param name="items">Collection of strings to test the filter against</param>
        /// <returns></returns>
        public static bool ContainedByCaseInsensitive(this string filter, params string[] items)
        {

            foreach (string item in items)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    // An empty filter matches any non-empty item; null or empty items never match.
                    if (item.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
