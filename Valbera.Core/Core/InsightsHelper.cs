using System.Collections.Generic;
using System.Xml.Linq;
using Valbera.Core.Telemetry;

namespace Valbera.Core
{
    public enum TelemetryCategory
    {
        Usage,
        Error
    }

    /// <summary>Usage telemetry: named events with properties and metrics, and page views.</summary>
    public static class InsightsHelper
    {
        public static void TrackEvent(string name, TelemetryCategory category = default, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            TelemetryClient.PostAsync(new XElement("Event", new XAttribute("Name", name), new XAttribute("Category", category),
                TelemetryClient.Properties("Properties", properties), TelemetryClient.Properties("Metrics", metrics)));
        }

        public static void TrackPageView(string page)
        {
            TelemetryClient.PostAsync(new XElement("PageView", new XAttribute("Page", page)));
        }

        /// <summary>Sends what is still under way before the program ends.</summary>
        public static void Close()
        {
            TelemetryClient.Flush();
        }
    }
}
