namespace Valbera.Integration.Utils
{
    public static class StringUtils
    {
        /// <summary>True when <paramref name="value"/> starts with <paramref name="prefix"/>; false when either is null.</summary>
        public static bool StartsWith(string value, string prefix)
        {
            return value != null && prefix != null && value.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsNullOrWhiteSpace(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
