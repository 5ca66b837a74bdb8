using System.Collections.Generic;
using System.Linq;

namespace FirstFloor.ModernUI.App
{
    /// <summary>
    /// Java-style calls kept from the reader SDK's Java samples: get answers default (null) for a
    /// missing key instead of throwing, put adds or overwrites.
    /// </summary>
    public static class DictionaryExtensions
    {
        public static TValue get<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }

        public static void put<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Java's substring(begin, end): end is exclusive.
        /// </summary>
        public static string JavaSubString(this string s, int begin, int end)
        {
            return s.Substring(begin, end - begin);
        }

        /// <summary>
        /// Each word with a capital first letter and the rest lower case: "CONNECT" gives "Connect".
        /// </summary>
        public static string SentenceCapWords(this string s)
        {
            return string.Join(" ", s.Split(' ').Select(w => w.Length == 0 ? w : char.ToUpper(w[0]) + w.Substring(1).ToLower()));
        }
    }
}
