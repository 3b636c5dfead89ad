/*
 * A read-only text box that records a key combination as text. It swallows every key press and
 * clears the text on a bare Delete, Backspace or Escape. It ignores presses with no modifier and
 * presses of lone modifier keys, and otherwise writes the held modifiers in a fixed order,
 * followed by the key name in upper case.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CroplandWpf.Components
{
    public class HotkeyTextBox : TextBox
    {
        static HotkeyTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(HotkeyTextBox),
                new FrameworkPropertyMetadata(typeof(HotkeyTextBox)));
        }

        public HotkeyTextBox()
        {
            IsReadOnly = true;
            IsReadOnlyCaretVisible = false;
            IsUndoEnabled = false;

            if (ContextMenu != null)
            {
                ContextMenu.Visibility = Visibility.Collapsed;
            }

            PreviewKeyDown += (sender, e) =>
            {
                // The event is marked handled first, so no key, including Tab or the arrow keys,
                // reaches the text box's own key handling, even on the paths that return early.
                e.Handled = true;

                var modifiers = Keyboard.Modifiers;
                // While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so
                // this reads the real key in Alt combinations.
                var key = e.Key == Key.System ? e.SystemKey : e.Key;

                if (modifiers == ModifierKeys.None && (key == Key.Delete || key == Key.Back || key == Key.Escape))
                {
                    Text = null;
                    return;
                }

                // Ignore keys without modifiers as well as lone modifier, WIN, APPS and CLEAR keys.
                if (modifiers == ModifierKeys.None ||
                    (key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftAlt || key == Key.RightAlt || key == Key.LeftShift || key == Key.RightShift || key == Key.LWin || key == Key.RWin || key == Key.Clear || key == Key.Back || key == Key.OemClear || key == Key.Apps))
                {
                    return;
                }

                // Example: Ctrl+Shift+F5 gives "CTRL + SHIFT + F5". Ctrl+1 gives "CTRL + D1",
                // because the text comes from the enum name.
                var hotkey = new StringBuilder();

                if (modifiers.HasFlag(ModifierKeys.Control)) hotkey.Append("CTRL + ");
                if (modifiers.HasFlag(ModifierKeys.Shift)) hotkey.Append("SHIFT + ");
                if (modifiers.HasFlag(ModifierKeys.Alt)) hotkey.Append("ALT + ");
                if (modifiers.HasFlag(ModifierKeys.Windows)) hotkey.Append("WIN + ");
                hotkey.Append(key.ToString().ToUpper());

                Text = hotkey.ToString();
            };
        }
    }
}
