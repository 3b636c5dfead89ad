using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Valbera.Utils
{
    /// <summary>
    /// Sorts by text with digit runs compared as numbers, so "file2" comes before "file10".
    /// </summary>
    public static class NaturalSorting
    {
        public static List<T> Sort<T>(List<T> items, Func<T, string> key)
        {
            return items.OrderBy(e => Regex.Replace(key(e) ?? "", @"\d+", m => m.Value.PadLeft(20, '0')), StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
