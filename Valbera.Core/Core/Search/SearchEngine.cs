using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valbera.Core.Plugins;
using Valbera.Core.Plugins.Manifests.Extensions;

namespace Valbera.Core.Search
{
    /// <summary>
    /// Searches the skills service's commands: GET search?text&amp;fileTypes&amp;lang gives
    /// <c>&lt;SearchResults&gt;&lt;SearchResult DisplayString HighlightString/&gt;…</c>.
    /// </summary>
    public class SearchEngine
    {
        private readonly Action<object, Exception> _onError;

        public SearchEngine(Action<object, Exception> onError)
        {
            _onError = onError;
        }

        /// <summary>The commands matching the text for the file types; a failed search is told to onError and gives none.</summary>
        public async Task<IEnumerable<SearchResult>> GetSearchResults(string text, string[] fileTypeIds, CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                var url = ServiceClient.GetUrl("search", ("text", text), ("fileTypes", string.Join(";", fileTypeIds ?? new string[0])), ("lang", "en"));
                var xml = await ServiceClient.GetXmlAsync(url, cancellationTokenSource?.Token ?? CancellationToken.None).ConfigureAwait(false);
                return xml.Elements("SearchResult").Select(e => new SearchResult(e.Attr("DisplayString"), e.Attr("HighlightString"))).ToList();
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                _onError?.Invoke(this, ex);
                return Enumerable.Empty<SearchResult>();
            }
        }
    }
}
