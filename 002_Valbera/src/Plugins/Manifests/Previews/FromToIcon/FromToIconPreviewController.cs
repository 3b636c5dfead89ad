/*
 * Fills a from/to/icon preview model from a skill's preview source: a list of From strings, a list
 * of To strings and an icon category. With no source, the model is reset to empty lists and
 * CategoryType.None.
 */
using Valbera.Integration.Preview.FromToIcon;
using Valbera.UI.Previews.FromToIcon;
using System.Collections.ObjectModel;

namespace Valbera.Plugins.Manifests.Previews.FromToIcon
{
    public class FromToIconPreviewController : PreviewController<SkillWithFromToIconPreview, UIFromToIconPreviewViewModel>
    {
        public FromToIconPreviewController(SkillWithFromToIconPreview skill)
            : base(skill)
        {
        }

        protected override UIFromToIconPreviewViewModel CreateModel()
        {
            return new UIFromToIconPreviewViewModel();
        }

        protected override void SetModelFromSkill()
        {
            if (Skill.Source != null)
            {
                // The lists are copied into new ObservableCollections, so later changes to the
                // source lists do not appear in the view until this runs again.
                this.Model.From = new ObservableCollection<string>(Skill.Source.From);
                this.Model.To   = new ObservableCollection<string>(Skill.Source.To  );
                this.Model.Icon = Skill.Source.Icon;
            }
            else
            {
                // Without a source, the lists are emptied and the icon cleared, so the view never
                // keeps a preview from an earlier file.
                this.Model.From = new ObservableCollection<string>();
                this.Model.To   = new ObservableCollection<string>();
                this.Model.Icon = Integration.Meta.CategoryType.None;
            }
        }
    }
}
