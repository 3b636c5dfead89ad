using System.Threading.Tasks;

namespace Valbera.Integration.Preview
{
    /// <summary>
    /// A skill that renders a live preview of its result for the current file and parameters.
    /// </summary>
    public interface ISkillWithPreview
    {
        FileInput CurrentFileInput { get; set; }
        Size PreviewSize { get; set; }

        /// <summary>Loads what the preview needs from <see cref="CurrentFileInput"/>.</summary>
        Task PreparePreview();

        /// <summary>Renders the preview for the given parameters into the skill's Source.</summary>
        Task PreviewSync(ParameterModel model);
    }
}
