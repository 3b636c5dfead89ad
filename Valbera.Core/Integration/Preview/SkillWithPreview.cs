using System.Threading.Tasks;

namespace Valbera.Integration.Preview
{
    /// <summary>
    /// A skill whose preview is a value of type <typeparamref name="T"/>, rendered into <see cref="Source"/>.
    /// </summary>
    public abstract class SkillWithPreview<T> : AbstractSkill, ISkillWithPreview
    {
        public FileInput CurrentFileInput { get; set; }
        public Size PreviewSize { get; set; }
        public T Source { get; protected set; }

        public abstract Task PreparePreview();
        public abstract Task PreviewSync(ParameterModel model);
    }
}
