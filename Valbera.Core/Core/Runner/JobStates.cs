namespace Valbera.Core
{
    /// <summary>
    /// States of a runner's job. The runner raises only Processing (alias Running), then one final state;
    /// the other in-progress names are the ones the GUI and the CLI test for.
    /// </summary>
    public enum JobStates
    {
        Pending,
        Ready,
        Waiting,
        Preparing,
        Processing,
        Running = Processing,
        Succeeded,
        Failed,
        Cancelled,
        Skipped
    }
}
