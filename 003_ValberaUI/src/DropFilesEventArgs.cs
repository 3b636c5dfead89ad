/*
 * Event arguments carrying the dropped files' strings exactly as the constructor received them.
 */
using System;

namespace Valbera.UI
{
    public class DropFilesEventArgs : EventArgs
    {
        public DropFilesEventArgs(string[] files)
        {
            this.Files = files;
        }

        public string[] Files
        {
            get;
            set;
        }
    }
}
