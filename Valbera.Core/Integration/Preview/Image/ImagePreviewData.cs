namespace Valbera.Integration.Preview.Image
{
    public class ImagePreviewData
    {
        /// <summary>The encoded image (e.g. PNG bytes).</summary>
        public byte[] ImageData { get; set; }
    }
}
