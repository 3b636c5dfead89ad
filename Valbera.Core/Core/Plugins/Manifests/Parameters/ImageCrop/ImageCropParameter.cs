/*
 * Stores a crop rectangle as four integers that ParseValue reads from the ';'-separated value and
 * FormatValue writes back. The source file it applies to comes from ParameterWithFileInfo.
 */
namespace Valbera.Core.Plugins.Manifests.Parameters.ImageCrop
{
    /// <summary>
    /// A crop rectangle in source pixels. Value: "CropX;CropY;CropWidth;CropHeight", e.g. "10;10;200;100".
    /// </summary>
    public class ImageCropParameter : ParameterWithFileInfo
    {
        public int CropX { get; set; }
        public int CropY { get; set; }
        public int CropWidth { get; set; }
        public int CropHeight { get; set; }

        protected override object GetValue() => FormatValue();

        protected override void ParseValue(string value)
        {
            var parts = SplitValue(value, 4);
            // The (int) cast truncates toward zero, so a parsed 10.7 becomes 10.
            CropX = (int)ParseDouble(parts[0]);
            CropY = (int)ParseDouble(parts[1]);
            CropWidth = (int)ParseDouble(parts[2]);
            CropHeight = (int)ParseDouble(parts[3]);
        }

        protected override string FormatValue() => string.Join(";", CropX, CropY, CropWidth, CropHeight);
    }
}
