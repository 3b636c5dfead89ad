using Valbera.Core.Extensions;

namespace Valbera.Core.Properties
{
    /// <summary>
    /// Names and addresses of the product. The web pages and the licence service are on the server of
    /// <see cref="Settings.ServerUrl"/>.
    /// </summary>
    public static class Resources
    {
        public static string ApplicationName => "Valbera";
        public static string CompanyName => "Valbera";
        /// <summary>Output file name: the input's name with the output's extension.</summary>
        public static string DefaultPathTemplate => "<FileName>.<Extension>";
        public static string LicenseUrl => Settings.Default.ServerUrl.WithTrailingSlash() + "license/";
        /// <summary>No secret is shipped with the program.</summary>
        public static string LicenseSecret => "";
        public static string PurchaseUrl => Settings.Default.ServerUrl.WithTrailingSlash() + "purchase";
        public static string FeedbackUrl => Settings.Default.ServerUrl.WithTrailingSlash() + "feedback";
        public static string PrivacyUrl => Settings.Default.ServerUrl.WithTrailingSlash() + "privacy";
        public static string ContactUrl => Settings.Default.ServerUrl.WithTrailingSlash() + "contact";
        public static string ActivationsUrl => Settings.Default.ServerUrl.WithTrailingSlash() + "activations";
    }
}
