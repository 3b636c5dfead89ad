/*
 * Chooses the preview controller that fits a skill.
 */
using Valbera.Integration;

namespace Valbera.Plugins.Manifests.Previews
{
    public interface IPreviewControllerFactory
    {
        IPreviewController Create(AbstractSkill skill);
    }
}
