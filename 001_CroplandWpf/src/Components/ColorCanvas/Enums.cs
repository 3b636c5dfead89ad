/*
 * Two-valued choices for a colour mode, a colour sorting order and a left or right side.
 */
namespace CroplandWpf.Components.ColorCanvas
{
  public enum ColorMode
  {
    ColorPalette,
    ColorCanvas
  }

  public enum ColorSortingMode
  {
    Alphabetical,
    HueSaturationBrightness
  }

  public enum LocationLR
  {
    Left,
    Right
  }
}
