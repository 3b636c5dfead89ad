/*
 * A contract for elements that expose one method to take keyboard focus.
 */
using System.Windows;

namespace CroplandWpf.Components
{
  public interface IFocusableElement
  {
    void KeyboardFocus();
  }
}
