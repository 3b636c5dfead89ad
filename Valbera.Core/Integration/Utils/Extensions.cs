using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Valbera.Integration.Utils
{
    public static class CommonExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>Copies every entry of <paramref name="values"/> into the dictionary, replacing entries with the same key.</summary>
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> values)
        {
            if (values == null)
                return;
            foreach (var pair in values)
                dictionary[pair.Key] = pair.Value;
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>The file extension of a path, in lower case without its dot.</summary>
        public static string GetExtension(this string path)
        {
            return FileUtils.GetExtension(path);
        }

        /// <summary>The text with its first letter in upper case.</summary>
        public static string Capitalize(this string value)
        {
            return string.IsNullOrEmpty(value) ? value : char.ToUpper(value[0], CultureInfo.InvariantCulture) + value.Substring(1);
        }

        /// <summary>
        /// The text as a name usable in URLs and command lines: lower-case letters and digits, other runs of
        /// characters become one '-' ('&amp;' is kept when allowed).
        /// </summary>
        public static string FriendlyUrl(this string value, bool allowAmpersand = true)
        {
            var text = new StringBuilder();
            foreach (var c in value.Normalize(NormalizationForm.FormD).Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark))
            {
                if (char.IsLetterOrDigit(c) && c < 128 || allowAmpersand && c == '&')
                    text.Append(char.ToLowerInvariant(c));
                else if (text.Length > 0 && text[text.Length - 1] != '-')
                    text.Append('-');
            }
            return text.ToString().TrimEnd('-');
        }
    }
}
