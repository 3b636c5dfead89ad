/*
 * Width and height of the area a skill's preview is rendered for.
 */
namespace Valbera.Integration.Preview
{
    public class Size
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
