using System.Collections.Generic;
using System.Text;

namespace Garlebex.Share.Extensions
{
    public static class DirectoryInfoExtensions
    {
        /// <summary>
        /// Writes out the entries, each key then its value: { "+#": 3 } gives "+#3".
        /// </summary>
        public static string ToString<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<TKey, TValue> pair in dictionary)
            {
                sb.Append(pair.Key).Append(pair.Value);
            }
            return sb.ToString();
        }
    }
}
