/*
 * Answers to the runner's replace-file question; Cancel also stops later jobs.
 */
namespace Valbera.Integration
{
    public enum DialogOption
    {
        Yes,
        No,
        Cancel
    }
}
