/*
 * Event data saying whether a text box had focus, with a settable Handled flag for handlers.
 */
using System;

namespace Valbera.UI
{
    public class PasteFilesEventArgs:EventArgs
    {
        public bool FocusElementIsTextBox { get; set; }

        public bool Handled { get; set; }

        public PasteFilesEventArgs(bool focusElementIsTextBox)
        {
            this.FocusElementIsTextBox = focusElementIsTextBox;
        }
    }
}
