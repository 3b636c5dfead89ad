/*
 * Declares two empty event-argument types, one routed, one plain.
 */
using System;
using System.Windows;

namespace CroplandWpf.Components.ColorCanvas
{
  public class QueryMoveFocusEventArgs : RoutedEventArgs
  {
  }

  public class InputValidationErrorEventArgs : EventArgs
  {
  }
}
