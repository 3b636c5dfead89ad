/*
 * Sends analytics events and screen views as small XML elements through the telemetry client,
 * without awaiting the post.
 */
using System.Xml.Linq;
using Valbera.Core.Telemetry;

namespace Valbera.Analytics
{
    /// <summary>Analytics in action/category/label/value form, and screen views.</summary>
    public static class Tracker
    {
        public static void TrackEvent(string action, string category, string label = null, long? value = null)
        {
            // Label and Value are left out when null, because XElement ignores null content.
            TelemetryClient.PostAsync(new XElement("Analytics", new XAttribute("Action", action), new XAttribute("Category", category),
                label == null ? null : new XAttribute("Label", label), value == null ? null : new XAttribute("Value", value)));
        }

        public static void TrackScreenView(string screen)
        {
            TelemetryClient.PostAsync(new XElement("ScreenView", new XAttribute("Screen", screen)));
        }
    }
}
