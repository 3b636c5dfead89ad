namespace Valbera.Core.Extensions
{
    public static class UrlExtensions
    {
        /// <summary>The URL with one '/' at its end, so a relative path can be appended.</summary>
        public static string WithTrailingSlash(this string url)
        {
            return url.EndsWith("/") ? url : url + "/";
        }
    }
}
