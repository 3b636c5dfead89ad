/*
 * Maps a skill to the controller for its preview type by checking its runtime type against the
 * four supported preview skills. Any other skill raises an ArgumentException that names the
 * skill's type.
 */
using Valbera.Integration;
using Valbera.Integration.Preview;
using Valbera.Integration.Preview.Property;
using Valbera.Integration.Preview.FromToIcon;
using Valbera.Plugins.Manifests.Previews.FromToIcon;
using Valbera.Plugins.Manifests.Previews.Property;
using System;
using Valbera.Integration.Preview.Image;
using Valbera.Integration.Preview.Media;
using Valbera.Plugins.Manifests.Previews.Image;
using Valbera.Plugins.Manifests.Previews.Media;

namespace Valbera.Plugins.Manifests.Previews
{
    public class PreviewControllerFactory : IPreviewControllerFactory
    {
        public IPreviewController Create(AbstractSkill skill)
        {
            // Cases are tried in order, and the first type that matches wins. The image case
            // matches only skills whose preview data type is ImagePreviewData.
            switch (skill)
            {
                case SkillWithImagePreview<ImagePreviewData> skillWithImagePreview: return new ImagePreviewController(skillWithImagePreview);
                case SkillWithMediaPreview   skillWithMediaPreview   : return new MediaPreviewController(skillWithMediaPreview);
                case SkillWithPropertyPreview skillWithPropertyPreview: return new PropertyPreviewController(skillWithPropertyPreview);
                case SkillWithFromToIconPreview skillWithFromToIconPreview: return new FromToIconPreviewController(skillWithFromToIconPreview);
            }

            // This is reached when the skill matches none of the four types. The message includes
            // its runtime type so the unsupported skill can be identified.
            throw new ArgumentException($"Unsupported preview type in skill {skill.GetType()}", nameof(skill));
        }
    }
}
