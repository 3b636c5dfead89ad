namespace Valbera.Core.Search
{
    public class SearchResult
    {
        public SearchResult(string displayString, string highlightString)
        {
            DisplayString = displayString;
            HighlightString = highlightString;
        }

        /// <summary>The command, e.g. "convert to png".</summary>
        public string DisplayString { get; }
        /// <summary>The part of <see cref="DisplayString"/> that matched the search text.</summary>
        public string HighlightString { get; }

        public override string ToString() => DisplayString;
    }
}
