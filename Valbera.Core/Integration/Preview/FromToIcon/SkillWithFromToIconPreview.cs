/*
 * A skill preview naming what goes in and what comes out, with a CategoryType choosing the icon
 * shown between them.
 */
using System.Collections.Generic;
using Valbera.Integration.Meta;

namespace Valbera.Integration.Preview.FromToIcon
{
    public abstract class SkillWithFromToIconPreview : SkillWithPreview<FromToIconPreview>
    {
    }

    public class FromToIconPreview
    {
        public IEnumerable<string> From { get; set; }
        public IEnumerable<string> To { get; set; }
        public CategoryType Icon { get; set; }
    }
}
