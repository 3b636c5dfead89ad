/*
 * Talks to the skills service over HTTP with XML bodies. GetUrl joins the configured server
 * address, a path and query pairs. The GET and POST helpers share one HttpClient and pass each
 * response to ReadAsync. ReadAsync parses the body and turns error responses into exceptions.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Valbera.API.Exceptions;
using Valbera.Core.Properties;

namespace Valbera.Core.Plugins
{
    /// <summary>
    /// Plain XML over HTTP to the skills service at <see cref="Settings.ServerUrl"/>.
    /// </summary>
    internal static class ServiceClient
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

        public static string GetUrl(string path, params (string Key, string Value)[] query)
        {
            var baseUrl = Settings.Default.ServerUrl;
            // A base address without a trailing slash gets one, so the path is appended as a child
            // segment.
            return AppendQuery((baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/") + path, query);
        }

        public static string AppendQuery(string url, params (string Key, string Value)[] query)
        {
            // Pairs with a null value are dropped and both parts are escaped; ("id","a b") and
            // ("v",null) give "id=a%20b".
            var pairs = query.Where(e => e.Value != null).Select(e => Uri.EscapeDataString(e.Key) + "=" + Uri.EscapeDataString(e.Value));
            // If the url already has a query, the pairs are joined with "&" rather than a second
            // "?".
            return pairs.Any() ? url + (url.Contains("?") ? "&" : "?") + string.Join("&", pairs) : url;
        }

        public static async Task<XElement> GetXmlAsync(string url, CancellationToken token = default)
        {
            using var response = await Client.GetAsync(url, token).ConfigureAwait(false);
            return await ReadAsync(response).ConfigureAwait(false);
        }

        public static async Task<XElement> PostXmlAsync(string url, XElement body, CancellationToken token = default)
        {
            using var content = new StringContent(body.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "application/xml");
            using var response = await Client.PostAsync(url, content, token).ConfigureAwait(false);
            return await ReadAsync(response).ConfigureAwait(false);
        }

        /// <summary>
        /// The body as XML (null when empty); a refusal (<c>&lt;Error Type="…" Message="…"/&gt;</c>) becomes an exception.
        /// </summary>
        private static async Task<XElement> ReadAsync(HttpResponseMessage response)
        {
            // The body is read before the status check so an error response can supply its own
            // message.
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // XElement.Parse throws on a non-empty body that is not XML, whatever the status code.
            var xml = string.IsNullOrWhiteSpace(text) ? null : XElement.Parse(text);
            if (response.IsSuccessStatusCode)
                return xml;
            // Without a Message attribute, the status code and reason are used, for example "404
            // Not Found".
            var message = (string)xml?.Attribute("Message") ?? $"{(int)response.StatusCode} {response.ReasonPhrase}";
            if ((string)xml?.Attribute("Type") == "InvalidActivation")
                throw new InvalidActivationException(message);
            throw new HttpRequestException(message);
        }
    }
}
