/*
 * A contract pairing a boolean CommitInput call with an event for input validation errors.
 */
namespace CroplandWpf.Components.ColorCanvas
{
  public interface IValidateInput
  {
    event InputValidationErrorEventHandler InputValidationError;

    bool CommitInput();
  }
}
