/*
 * Holds the media a preview pane plays as a Stream, notifying bindings when a different stream
 * instance is assigned.
 */
using System.IO;

namespace Valbera.UI.Previews.Media
{
    public class UIMediaPreviewViewModel : UIPreviewViewModel
    {
        private Stream _source;

        public Stream Source
        {
            get => _source;
            set
            {
                if (value == _source) return;
                _source = value;
                OnPropertyChanged("Source");
            }
        }
        
    }
}
