namespace Valbera.UI.Previews.Property
{
    /// <summary>
    /// One label/value row of a property preview.
    /// </summary>
    public class UIPropertyViewModel
    {
        public string Title { get; set; }
        public string Value { get; set; }
    }
}
