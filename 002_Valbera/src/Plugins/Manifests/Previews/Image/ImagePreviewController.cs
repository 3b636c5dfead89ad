/*
 * Turns a skill's image preview bytes into a frozen BitmapImage and sets it as the view model's
 * source through the dispatcher. It also resizes the preview only when the skill reports it is
 * ready, then asks the skill to fit the image and renders the preview again.
 */
using Valbera.Integration.Preview;
using Valbera.Integration.Preview.Image;
using Valbera.UI.Previews.Image;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Valbera.Plugins.Manifests.Previews.Image
{
    public class ImagePreviewController : PreviewController<SkillWithImagePreview<ImagePreviewData>, UIImagePreviewViewModel>
    {
        /// <summary>
        /// This captures the dispatcher of the thread that builds the controller. SetModelFromSkill
        /// can run on a pool thread after ConfigureAwait(false), so the image is handed over
        /// through this dispatcher.
        /// </summary>
        private Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        public ImagePreviewController(SkillWithImagePreview<ImagePreviewData> skill)
            : base(skill)
        {
        }

        protected override UIImagePreviewViewModel CreateModel()
        {
            return new UIImagePreviewViewModel();
        }

        protected override void SetModelFromSkill()
        {
            // With missing or empty data the method returns early, and the previous image stays in
            // the model.
            if (Skill.Source?.ImageData == null || Skill.Source.ImageData.Length == 0) { return; }

            BitmapImage bitmapImage = null;
            try
            {
                bitmapImage = new BitmapImage();
                using (var stream = new MemoryStream(Skill.Source.ImageData))
                {
                    stream.Position = 0;
                    bitmapImage.BeginInit();
                    bitmapImage.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    // OnLoad decodes the whole stream during EndInit, so the bitmap stays usable
                    // after the MemoryStream is disposed.
                    bitmapImage.CacheOption   = BitmapCacheOption.OnLoad;
                    bitmapImage.UriSource     = null;
                    bitmapImage.StreamSource  = stream;
                    bitmapImage.EndInit();
                }
                // Freezing makes the bitmap readable from other threads, which it must be before
                // it goes to the dispatcher thread.
                bitmapImage.Freeze();

                // BeginInvoke queues the assignment and returns at once, so Model.Source changes
                // some time after this method ends.
                _dispatcher.BeginInvoke(new System.Action(() => { Model.Source = bitmapImage; }));
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// When the skill is not ready, nothing happens and the stored preview size is left
        /// unchanged. Otherwise the size is stored, the image is fitted and the preview is synced
        /// again with the last parameter model.
        /// </summary>
        public override async Task SetPreviewSizeAsync(double width, double height)
        {
            if (Skill.IsReadyToFitPreview())
            {
                await base.SetPreviewSizeAsync(width, height).ConfigureAwait(false);
                Skill.FitPreviewImageSize();
                await UpdatePreviewAsync().ConfigureAwait(false);
            }
        }
    }
}
