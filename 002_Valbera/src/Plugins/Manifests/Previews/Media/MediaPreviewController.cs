/*
 * Passes a media skill's Source straight into the media preview view model each time the model is
 * refreshed from the skill.
 */
using Valbera.Integration.Preview.Media;
using Valbera.UI.Previews.Media;

namespace Valbera.Plugins.Manifests.Previews.Media
{
    public class MediaPreviewController : PreviewController<SkillWithMediaPreview, UIMediaPreviewViewModel>
    {
        public MediaPreviewController(SkillWithMediaPreview skill)
            : base(skill)
        {
        }

        protected override UIMediaPreviewViewModel CreateModel()
        {
            return new UIMediaPreviewViewModel();
        }

        protected override void SetModelFromSkill()
        {
            Model.Source = Skill.Source;
        }
    }
}
