/*
 * The roles a grid line beacon can take: header, vertical or horizontal.
 */
using System.Windows;

namespace CroplandWpf.PresentationHelpers
{
  public enum GridLineBeaconRole
  {
    Header,
    Vertical,
    Horizontal
  }
}
