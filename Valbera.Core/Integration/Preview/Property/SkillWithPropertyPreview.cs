/*
 * A skill preview made of label and value pairs, rendered as the skill's Source.
 */
using System.Collections.Generic;

namespace Valbera.Integration.Preview.Property
{
    public abstract class SkillWithPropertyPreview : SkillWithPreview<IEnumerable<PropertyPreview>>
    {
    }

    public class PropertyPreview
    {
        public string Label { get; set; }
        public string Value { get; set; }
    }
}
