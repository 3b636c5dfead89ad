namespace Valbera.Integration.Meta
{
    /// <summary>
    /// A skill's category as the skills service names it (CommandMatch.Category).
    /// </summary>
    public enum CategoryType
    {
        None,
        Conversion,
        Merge,
        CloudSkill
    }
}
