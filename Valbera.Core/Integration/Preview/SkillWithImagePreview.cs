namespace Valbera.Integration.Preview
{
    public abstract class SkillWithImagePreview<T> : SkillWithPreview<T>
    {
        /// <summary>TRUE once the preview image is loaded and can be fitted to <see cref="SkillWithPreview{T}.PreviewSize"/>.</summary>
        public abstract bool IsReadyToFitPreview();

        /// <summary>Fits the loaded preview image to the current <see cref="SkillWithPreview{T}.PreviewSize"/>.</summary>
        public abstract void FitPreviewImageSize();
    }
}
