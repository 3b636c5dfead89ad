using System.Threading.Tasks;
using System.Xml.Linq;

namespace Valbera.Core.Telemetry
{
    /// <summary>One search session as it is reported: what was searched and how a skill was chosen, or that none was.</summary>
    public class TelemetrySearchRequest
    {
        public const string TRIGGER_SELECTED_SEARCH = "selected-search";
        public const string TRIGGER_SELECTED_MATCHES = "selected-matches";
        public const string TRIGGER_SELECTED_RECOMMENDATION = "selected-recommendation";
        public const string TRIGGER_SELECTED_INTEREST = "selected-interest";
        public const string TRIGGER_SELECTED_RELATED = "selected-related";
        public const string TRIGGER_ABORTED = "aborted";

        public string ClientName { get; set; }
        public string ClientKey { get; set; }
        public string Trigger { get; set; }
        public string SearchText { get; set; }
        public int ResultCount { get; set; }
        public string Selected { get; set; }
        public string FileTypeIds { get; set; }

        public XElement ToXml()
        {
            return new XElement("Search", new XAttribute("ClientKey", ClientKey ?? ""), new XAttribute("Trigger", Trigger ?? ""),
                new XAttribute("SearchText", SearchText ?? ""), new XAttribute("ResultCount", ResultCount),
                new XAttribute("Selected", Selected ?? ""), new XAttribute("FileTypeIds", FileTypeIds ?? ""));
        }
    }

    /// <summary>
    /// Keeps the last search of the session and reports it with the way the session ended: a search result, another
    /// list, or nothing chosen (aborted).
    /// </summary>
    public class TelemetrySearchRecorder
    {
        private readonly string _clientName;
        private readonly string _clientKey;
        private readonly object _lock = new object();
        private TelemetrySearchRequest _lastSearch;

        public TelemetrySearchRecorder(string clientName, string clientKey)
        {
            _clientName = clientName;
            _clientKey = clientKey;
        }

        /// <summary>Remembers a search and the number of results it gave.</summary>
        public Task LogAsync(string text, int count, string fileTypeIds)
        {
            lock (_lock)
                _lastSearch = new TelemetrySearchRequest { ClientName = _clientName, ClientKey = _clientKey, SearchText = text, ResultCount = count, FileTypeIds = fileTypeIds };
            return Task.CompletedTask;
        }

        /// <summary>Reports a skill chosen from a search result; the last search is then done.</summary>
        public Task TriggerSelectedSearchAsync(string selected, string fileTypeIds)
        {
            return Send(TelemetrySearchRequest.TRIGGER_SELECTED_SEARCH, selected, fileTypeIds);
        }

        /// <summary>Reports a skill chosen another way (<see cref="TelemetrySearchRequest"/>'s TRIGGER_ constants).</summary>
        public Task Trigger(string trigger, string command, string fileTypeIds)
        {
            return Send(trigger, command, fileTypeIds);
        }

        /// <summary>Reports a last search after which nothing was chosen.</summary>
        public Task TriggerAbortedAsync()
        {
            lock (_lock)
            {
                if (_lastSearch == null)
                    return Task.CompletedTask;
            }
            return Send(TelemetrySearchRequest.TRIGGER_ABORTED, null, null);
        }

        private Task Send(string trigger, string selected, string fileTypeIds)
        {
            TelemetrySearchRequest request;
            lock (_lock)
            {
                request = _lastSearch ?? new TelemetrySearchRequest { ClientName = _clientName, ClientKey = _clientKey };
                _lastSearch = null;
            }
            request.Trigger = trigger;
            request.Selected = selected;
            request.FileTypeIds = fileTypeIds ?? request.FileTypeIds;
            return TelemetryClient.PostAsync(request.ToXml());
        }
    }
}
