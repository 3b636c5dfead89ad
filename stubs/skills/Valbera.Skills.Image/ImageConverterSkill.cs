// Stand-in for a skill plug-in (image conversion), which can't be had: loaded by the engine from its NuGet package.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valbera.Core.Plugins.Manifests.Previews;
using Valbera.Integration;
using Valbera.Integration.Preview;
using Valbera.Integration.Preview.Image;

namespace Valbera.Skills.Image
{
    /// <summary>
    /// Converts images between png, jpg, bmp and gif. Parameters: "TargetType" (from the command's options) and
    /// "Quality" (1-100, for jpg). The preview shows the current file in the target format.
    /// </summary>
    public class ImageConverterSkill : SkillWithImagePreview<ImagePreviewData>
    {
        private Bitmap _original;
        private Bitmap _fitted;
        /// <summary>The host may resize the preview on another thread while it renders or changes the file.</summary>
        private readonly object _previewLock = new object();

        public override async Task<IList<string>> ProcessAsync(IList<FileInput> inputs, ParameterModel model, Func<string, string> getOutputPath, IProgress<int> progress, CancellationToken token)
        {
            var outputs = new List<string>();
            foreach (var input in inputs)
            {
                token.ThrowIfCancellationRequested();
                using (var image = System.Drawing.Image.FromFile(await input.GetContentPathAsync()))
                {
                    var targetType = TargetType(model);
                    var outputPath = getOutputPath(targetType);
                    using (var stream = File.Create(outputPath))
                    {
                        Save(image, stream, targetType, model);
                    }
                    outputs.Add(outputPath);
                }
                progress?.Report(outputs.Count * 100 / inputs.Count);
            }
            return outputs;
        }

        public override async Task PreparePreview()
        {
            var path = CurrentFileInput != null ? await CurrentFileInput.GetContentPathAsync() : null;
            lock (_previewLock)
            {
                _original?.Dispose();
                _original = null;
                if (path != null)
                {
                    using (var image = System.Drawing.Image.FromFile(path))
                    {
                        _original = new Bitmap(image);
                    }
                    FitPreviewImageSize();
                }
            }
        }

        public override Task PreviewSync(ParameterModel model)
        {
            lock (_previewLock)
            {
                if (_fitted != null)
                {
                    using (var stream = new MemoryStream())
                    {
                        Save(_fitted, stream, TargetType(model), model);
                        Source = new ImagePreviewData { ImageData = stream.ToArray() };
                    }
                }
            }
            return Task.CompletedTask;
        }

        public override bool IsReadyToFitPreview() => _original != null;

        public override void FitPreviewImageSize()
        {
            lock (_previewLock)
            {
                _fitted?.Dispose();
                _fitted = PreviewImage.Fit(_original, PreviewSize);
            }
        }

        private static string TargetType(ParameterModel model)
        {
            var targetType = (model?["TargetType"] as string ?? "png").ToLowerInvariant();
            return targetType == "jpeg" ? "jpg" : targetType;
        }

        private static void Save(System.Drawing.Image image, Stream stream, string targetType, ParameterModel model)
        {
            switch (targetType)
            {
                case "png": image.Save(stream, ImageFormat.Png); break;
                case "gif": image.Save(stream, ImageFormat.Gif); break;
                case "bmp":
                    using (var flat = Flatten(image)) flat.Save(stream, ImageFormat.Bmp);
                    break;
                case "jpg":
                    var quality = Convert.ToInt64(model?["Quality"] ?? 90.0);
                    var encoder = ImageCodecInfo.GetImageEncoders().First(e => e.FormatID == ImageFormat.Jpeg.Guid);
                    using (var parameters = new EncoderParameters(1))
                    using (var flat = Flatten(image))
                    {
                        parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                        flat.Save(stream, encoder, parameters);
                    }
                    break;
                default: throw new ArgumentException($"Can't convert to '{targetType}'.");
            }
        }

        /// <summary>The image on a white background, for formats without transparency.</summary>
        private static Bitmap Flatten(System.Drawing.Image image)
        {
            var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.DrawImage(image, 0, 0, image.Width, image.Height);
            }
            return bitmap;
        }
    }
}
