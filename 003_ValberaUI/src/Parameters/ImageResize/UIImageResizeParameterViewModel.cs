/*
 * Target width and height, each with its own ResizeModes, plus the source image's pixel size; all
 * are integers set through the inherited Set. Setting a target leaves the stored source size as it
 * was.
 */
using Valbera.Core.Plugins.Manifests.Enums;

namespace Valbera.UI.Parameters.ImageResize
{
    public class UIImageResizeParameterViewModel : UIParameterViewModel
    {
        private int _targetWidth;
        public int TargetWidth { get => _targetWidth; set => Set(ref _targetWidth, value); }

        private int _targetHeight;
        public int TargetHeight { get => _targetHeight; set => Set(ref _targetHeight, value); }

        private ResizeModes _widthResizeMode;
        public ResizeModes WidthResizeMode { get => _widthResizeMode; set => Set(ref _widthResizeMode, value); }

        private ResizeModes _heightResizeMode;
        public ResizeModes HeightResizeMode { get => _heightResizeMode; set => Set(ref _heightResizeMode, value); }

        private int _sourcePixelWidth;
        public int SourcePixelWidth { get => _sourcePixelWidth; set => Set(ref _sourcePixelWidth, value); }

        private int _sourcePixelHeight;
        public int SourcePixelHeight { get => _sourcePixelHeight; set => Set(ref _sourcePixelHeight, value); }
    }
}
