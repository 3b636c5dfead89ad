using System;

namespace CroplandWpf.Components
{
  /// <summary>
  /// Member order is the implicit numeric value, so inserting members shifts the values of those
  /// after them.
  /// </summary>
  public enum TimePickerFormat
  {
    HHMM,
    HHMMSS,
    MMSS,
    HH
  }

  public enum TimePickerValuePart
  {
    Hours,
    Minutes,
    Seconds
  }

  public enum WindowControlButtonRole
  {
    NA,
    MinimizeMaximize,
    Close
  }

  /// <summary>
  /// Horizontal part first, then vertical; the nine members cover every pairing of the two axes.
  /// </summary>
  public enum CombinedAlignment 
  {
    LeftTop,
    CenterTop,
    RightTop,
    LeftCenter,
    CenterCenter,
    RightCenter,
    LeftBottom,
    CenterBottom,
    RightBottom
  }

  /// <summary>
  /// NA is the default (zero) value, so an unset role never means Move or a resize.
  /// </summary>
  public enum ResizeThumbRole
  {
    NA,
    Move,
    ResizeLeftTop,
    ResizeTop,
    ResizeRightTop,
    ResizeLeft,
    ResizeRight,
    ResizeLeftBottom,
    ResizeBottom,
    ResizeRightBottom
  }

  public enum DragActionType
  {
    Started,
    Delta,
    Completed
  }

  public enum ResizeMode
  {
    Absolute,
    Relative
  }

  /// <summary>
  /// A mutable struct, so it is copied on assignment and when passed by value.
  /// </summary>
  public struct ImageResizeThumbDragDelta
  {
    public ResizeThumbRole Role;

    public double hChange;
    public double vChange;
  }

  public enum InputDialogResultActionType
  {
    Close,
    Positive,
    Negative
  }

  public enum TimeFormat
  {
    Short,
    Long
  }

  public enum MessageBoxType
  {
    None,
    Question,
    Information,
    Warning,
    Exception
  }

  /// <summary>
  /// Item: a listed item was chosen; RawTextInput: the typed text was committed without one.
  /// Enter and KeyDown are the same values under the names the main window's controller reads.
  /// </summary>
  public enum SearchResultKind
  {
    Empty,
    Item,
    RawTextInput,
    Enter = Item,
    KeyDown = RawTextInput
  }

  public enum ToolTipPlacement
  {
    Top,
    Left,
    Right,
    Bottom
  }
}
