/*
 * Holds a target size and a resize mode per axis, and measures the source image whenever its file
 * is set. ParameterWithFileInfo.Reset assigns SourceFileInfo from the model's first input file.
 * The setter override then reads that image's pixel size. ParseValue and FormatValue convert the
 * four fields to and from the ';'-separated value.
 */
using System;
using System.IO;
using Valbera.Core.Plugins.Manifests.Enums;

namespace Valbera.Core.Plugins.Manifests.Parameters.ImageResize
{
    /// <summary>
    /// A target image size. Value: "TargetWidth;TargetHeight;WidthResizeMode;HeightResizeMode", e.g. "50;50;Percent;Percent".
    /// The source file gives the source pixel size.
    /// </summary>
    public class ImageResizeParameter : ParameterWithFileInfo
    {
        private FileInfo _sourceFileInfo;

        public int TargetWidth { get; set; }
        public int TargetHeight { get; set; }
        public ResizeModes WidthResizeMode { get; set; }
        public ResizeModes HeightResizeMode { get; set; }
        public int SourcePixelWidth { get; private set; }
        public int SourcePixelHeight { get; private set; }

        public override FileInfo SourceFileInfo
        {
            get => _sourceFileInfo;
            set
            {
                _sourceFileInfo = value;
                // Both sizes are cleared first, so a null file or a failed read never leaves the
                // previous file's size in place.
                SourcePixelWidth = SourcePixelHeight = 0;
                if (value == null)
                {
                    return;
                }
                try
                {
                    using (var stream = value.OpenRead())
                    using (var image = System.Drawing.Image.FromStream(stream, false, false))
                    {
                        SourcePixelWidth = image.Width;
                        SourcePixelHeight = image.Height;
                    }
                }
                catch (Exception ex) when (ex is ArgumentException || ex is IOException)
                {
                    // Not an image, or not readable: the source size stays unknown.
                }
            }
        }

        protected override object GetValue() => FormatValue();

        protected override void ParseValue(string value)
        {
            var parts = SplitValue(value, 4);
            // An empty field counts as 0, so "" split into four empty parts gives 0, 0 and the
            // enum defaults.
            TargetWidth = parts[0] == "" ? 0 : int.Parse(parts[0], Invariant);
            TargetHeight = parts[1] == "" ? 0 : int.Parse(parts[1], Invariant);
            // Enum.Parse ignores case here, so "percent" reads as Percent; an unknown name throws
            // ArgumentException.
            WidthResizeMode = parts[2] == "" ? default : (ResizeModes)Enum.Parse(typeof(ResizeModes), parts[2], true);
            HeightResizeMode = parts[3] == "" ? default : (ResizeModes)Enum.Parse(typeof(ResizeModes), parts[3], true);
        }

        /// <summary>
        /// The modes are written by enum name, so "50;50;Percent;Percent" round-trips through
        /// ParseValue.
        /// </summary>
        protected override string FormatValue() => string.Join(";", TargetWidth.ToString(Invariant), TargetHeight.ToString(Invariant), WidthResizeMode, HeightResizeMode);
    }
}
