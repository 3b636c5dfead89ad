namespace CroplandWpf.Components
{
    public class SearchResultInfo
    {
        public SearchResultInfo(SearchResultKind resultKind, object searchResult)
        {
            ResultKind = resultKind;
            SearchResult = searchResult;
        }

        public SearchResultKind ResultKind { get; }

        /// <summary>
        /// The chosen item for Enter, the typed text for KeyDown.
        /// </summary>
        public object SearchResult { get; }

        public T GetSearchResultAs<T>()
        {
            return (T)SearchResult;
        }
    }
}
