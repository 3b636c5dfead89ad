/*
 * Turns a skill's property preview entries into label/value rows for the property preview view
 * model.
 */
using Valbera.Integration.Preview.Property;
using Valbera.UI.Previews.Property;
using System.Collections.ObjectModel;

namespace Valbera.Plugins.Manifests.Previews.Property
{
    public class PropertyPreviewController : PreviewController<SkillWithPropertyPreview, UIPropertyPreviewViewModel>
    {
        public PropertyPreviewController(SkillWithPropertyPreview skill)
            : base(skill)
        {
        }

        protected override UIPropertyPreviewViewModel CreateModel()
        {
            return new UIPropertyPreviewViewModel();
        }

        protected override void SetModelFromSkill()
        {
            // A new collection replaces the old one each time. A null source therefore yields an
            // empty list and clears the rows from earlier.
            var viewModels = new ObservableCollection<UIPropertyViewModel>();
            if (Skill.Source != null)
            {
                foreach (var propertyPreview in Skill.Source)
                {
                    var propViewModel = new UIPropertyViewModel
                    {
                        Title = propertyPreview.Label,
                        Value = propertyPreview.Value
                    };
                    viewModels.Add(propViewModel);
                }
            }
            Model.Source = viewModels;
        }
    }
}
