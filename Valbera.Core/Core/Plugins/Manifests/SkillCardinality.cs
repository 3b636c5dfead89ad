namespace Valbera.Core.Plugins.Manifests
{
    public enum CardinalityKind
    {
        /// <summary>One output per input: one job per file.</summary>
        OneToOne,
        /// <summary>Two or more inputs give one output (e.g. merge).</summary>
        TwoToOne,
        /// <summary>Any number of inputs give one output.</summary>
        XToOne
    }

    /// <summary>How many inputs a skill takes in one job.</summary>
    public class SkillCardinality
    {
        public SkillCardinality(CardinalityKind kind)
        {
            Kind = kind;
        }

        public CardinalityKind Kind { get; }
        public bool IsAtLeastTwoToOne => Kind == CardinalityKind.TwoToOne;
        public bool IsAtLeastXToOne => Kind == CardinalityKind.XToOne;
    }
}
