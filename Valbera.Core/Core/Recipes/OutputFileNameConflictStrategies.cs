namespace Valbera.Core
{
    /// <summary>
    /// What a run does when an output file already exists.
    /// </summary>
    public enum OutputFileNameConflictStrategies
    {
        Warn,
        Overwrite,
        UseNextAvailableFilename,
        Skip
    }
}
