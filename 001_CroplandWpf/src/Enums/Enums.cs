using System;

namespace CroplandWpf.Enums
{
  /// <summary>
  /// The direction to spin the value
  /// "Increase" increases the current value
  /// "Decrease" decreases the current value
  /// </summary>
  public enum SpinDirection
  {
    Increase,
    Decrease
  }


  /// <summary>
  /// Specifies the type of values to allow (flag enumerator)
  /// </summary>
  [Flags]
  public enum AllowedSpecialValues
  {
    /// <summary>
    /// Values are powers of two so they can be combined; None (zero) allows no special value.
    /// </summary>
    None = 0,
    NaN = 1,
    PositiveInfinity = 2,
    NegativeInfinity = 4,
    /// <summary>
    /// AnyInfinity is 6 and Any is 7, so HasFlag(AnyInfinity) is true only when both infinities are
    /// set.
    /// </summary>
    AnyInfinity = PositiveInfinity | NegativeInfinity,
    Any = NaN | PositiveInfinity | NegativeInfinity
  }


  /// <summary>
  /// Specifies the placement of the increment/decrement buttons
  /// </summary>
  public enum Location
  {
    Left,
    Right
  }


  /// <summary>
  /// Enumerator which specifies the valid directions to spin a value
  /// </summary>
  [Flags]
  public enum ValidSpinDirections
  {
    None = 0,
    Increase,
    Decrease
  }


  /// <summary>
  /// Specifies when to automatically select the contents in the NumericUpDown's value box
  /// </summary>
  public enum AutoSelectBehavior
  {
    Never,
    OnFocus
  }


  /// <summary>
  /// Disabled turns off mouse-wheel spinning regardless of focus or pointer position.
  /// </summary>
  public enum MouseWheelActiveTrigger
  {
    /// <summary>
    /// Only when the up/down control is focused
    /// </summary>
    Focused,
    /// <summary>
    /// Only when the up/down control is focused AND the mouse is over the control
    /// </summary>
    FocusedMouseOver,
    /// <summary>
    /// When the mouse is over the control and the control has (or any of its children have) keyboard focus
    /// </summary>
    MouseOver,
    Disabled
  }

}
