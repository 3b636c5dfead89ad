/*
 * Posts telemetry events without making callers wait. PostAsync stamps the element with the client
 * name and UTC time, starts SendAsync and records its task in Pending. Flush later waits up to
 * five seconds for whatever is still in Pending. SendAsync catches every exception from the post
 * and only traces it, so the tasks it returns do not fault.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Valbera.Core.Extensions;
using Valbera.Core.Properties;

namespace Valbera.Core.Telemetry
{
    /// <summary>Posts telemetry events as XML to the server's "telemetry" address; a failed post is dropped.</summary>
    internal static class TelemetryClient
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private static readonly List<Task> Pending = new List<Task>();

        public static Task PostAsync(XElement element)
        {
            element.SetAttributeValue("Client", CoreUtils.GetClientName());
            // The "o" format gives a round-trip ISO 8601 timestamp.
            element.SetAttributeValue("Time", DateTime.UtcNow.ToString("o"));
            var task = SendAsync(element);
            lock (Pending)
            {
                // Completed tasks are pruned on each post, so the list keeps only posts still
                // running at the last call and does not grow without bound.
                Pending.RemoveAll(t => t.IsCompleted);
                Pending.Add(task);
            }
            return task;
        }

        /// <summary>Waits a short while for the posts still under way.</summary>
        public static void Flush()
        {
            Task[] pending;
            lock (Pending)
                pending = Pending.ToArray();
            // The lock is released before waiting so posts can still be added. WaitAll returns
            // false rather than throwing when the five seconds run out.
            Task.WaitAll(pending, TimeSpan.FromSeconds(5));
        }

        public static XElement Properties<T>(string name, IDictionary<string, T> values)
        {
            // A null dictionary gives null, which XElement skips as content. Null values are
            // written as empty strings.
            return values == null ? null : new XElement(name, values.Select(p => new XElement("Item", new XAttribute("Key", p.Key), new XAttribute("Value", p.Value?.ToString() ?? ""))));
        }

        private static async Task SendAsync(XElement element)
        {
            try
            {
                using var content = new StringContent(element.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "application/xml");
                using var response = await Client.PostAsync(Settings.Default.ServerUrl.WithTrailingSlash() + "telemetry", content).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Telemetry not sent: " + ex.Message);
            }
        }
    }
}
