using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Size = Valbera.Integration.Preview.Size;

namespace Valbera.Core.Plugins.Manifests.Previews
{
    /// <summary>
    /// Helpers for skills with an image preview.
    /// </summary>
    public static class PreviewImage
    {
        /// <summary>A copy of the image scaled down (never up) to fit the preview size, keeping its proportions.</summary>
        public static Bitmap Fit(Image image, Size size)
        {
            var scale = Math.Min(1.0, Math.Min((size?.Width ?? image.Width) / image.Width, (size?.Height ?? image.Height) / image.Height));
            var bitmap = new Bitmap(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, 0, 0, bitmap.Width, bitmap.Height);
            }
            return bitmap;
        }
    }
}
