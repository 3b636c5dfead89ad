/*
 * Plain grouping of skill references under a category name, with no change notification.
 */
using System.Collections.Generic;

namespace Valbera.UI.ViewModels
{
    public class CategoryViewModel
    {
        public string Category { get; set; }
        public List<UISkillReferenceViewModel> Skills { get; set; }
    }

}
