/*
 * Handler signatures for events that query a focus move or report an input validation error.
 */
using System.Windows;

namespace CroplandWpf.Components.ColorCanvas
{
  public delegate void QueryMoveFocusEventHandler(object sender, QueryMoveFocusEventArgs e);

  public delegate void InputValidationErrorEventHandler(object sender, InputValidationErrorEventArgs e);
}
