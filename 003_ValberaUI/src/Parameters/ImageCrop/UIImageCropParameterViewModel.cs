/*
 * A crop rectangle in integers (X, Y, width, height) plus the FileInfo of its source; every value
 * is stored as given, without clamping to the source.
 */
using System.IO;

namespace Valbera.UI.Parameters.ImageCrop
{
    public class UIImageCropParameterViewModel : UIParameterViewModel
    {
        private FileInfo _sourceFileInfo;
        public FileInfo SourceFileInfo { get => _sourceFileInfo; set => Set(ref _sourceFileInfo, value); }

        private int _cropX;
        public int CropX { get => _cropX; set => Set(ref _cropX, value); }

        private int _cropY;
        public int CropY { get => _cropY; set => Set(ref _cropY, value); }

        private int _cropWidth;
        public int CropWidth { get => _cropWidth; set => Set(ref _cropWidth, value); }

        private int _cropHeight;
        public int CropHeight { get => _cropHeight; set => Set(ref _cropHeight, value); }
    }
}
