/*
 * Holds the image a preview pane shows, raising a change notification when a different ImageSource
 * is assigned through Source.
 */
using System.Windows.Media;

namespace Valbera.UI.Previews.Image
{
    public class UIImagePreviewViewModel:UIPreviewViewModel
    {
        private ImageSource _source;

        public ImageSource Source
        {
            get => _source;
            set
            {
                // Assigning the instance already held raises nothing.
                if (value == _source) return;
                _source = value;
                OnPropertyChanged("Source");
            }
        }
        
    }
}
