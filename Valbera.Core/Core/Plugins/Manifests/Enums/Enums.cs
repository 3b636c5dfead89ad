namespace Valbera.Core.Plugins.Manifests.Enums
{
    public enum HorizontalAlignments
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAlignments
    {
        Top,
        Center,
        Bottom
    }

    /// <summary>
    /// How a target size is given: in pixels, in percent of the source, or following the other side to keep the aspect ratio.
    /// </summary>
    public enum ResizeModes
    {
        Pixels,
        Percent,
        Auto
    }
}
