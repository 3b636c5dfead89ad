/*
 * Marks a visibility bridge participant as either the source side or the target side.
 */
using System.Windows;

namespace CroplandWpf.PresentationHelpers
{
  public enum VisibilityBridgeRole
  {
    Source,
    Target
  }
}
