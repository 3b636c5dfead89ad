namespace Valbera.UI.Parameters.Shared
{
    /// <summary>
    /// One entry of a Select or Options list; compared by reference, as the controllers' maps need.
    /// </summary>
    public class UIListParameterItemViewModel
    {
        public string Title { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }
}
