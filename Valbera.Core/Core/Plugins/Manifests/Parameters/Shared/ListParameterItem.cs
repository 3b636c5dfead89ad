namespace Valbera.Core.Plugins.Manifests.Parameters.Shared
{
    /// <summary>
    /// An item of a list parameter, read from an &lt;Item Id="..." Title="..."/&gt; element.
    /// </summary>
    public class ListParameterItem : IListParameterItem
    {
        public object Id { get; }
        public string Title { get; }

        public ListParameterItem(object id, string title)
        {
            Id = id;
            Title = title;
        }
    }
}
