using System;
using System.Windows;
using System.Windows.Input;

namespace CroplandWpf.Components.ColorCanvas
{
  public class QueryMoveFocusEventArgs : RoutedEventArgs
  {
    public QueryMoveFocusEventArgs(FocusNavigationDirection direction, bool reachedMaxLength)
    {
      FocusNavigationDirection = direction;
      ReachedMaxLength = reachedMaxLength;
    }

    public FocusNavigationDirection FocusNavigationDirection { get; }

    public bool ReachedMaxLength { get; }

    public bool CanMoveFocus { get; set; } = true;
  }

  public class InputValidationErrorEventArgs : EventArgs
  {
    public InputValidationErrorEventArgs(Exception exception)
    {
      Exception = exception;
    }

    public Exception Exception { get; }

    public bool ThrowException { get; set; }
  }
}
