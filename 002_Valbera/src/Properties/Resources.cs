/*
 * Fixed addresses of help and feedback pages, kept as constants.
 */
namespace Valbera.Properties
{
    /// <summary>
    /// Web pages the program opens in the browser.
    /// </summary>
    public static class Resources
    {
        public const string OpenSourceUrl = "https://valbera.com/open-source";
        public const string SuggestNewSkillUrl = "https://valbera.com/suggest-skill";
        /// <summary>
        /// Ends with an empty sessionId query value, so it is only complete once a session id is
        /// appended.
        /// </summary>
        public const string FeedbackForSessionUrl = "https://valbera.com/feedback?sessionId=";
        public const string LearnMoreUrl = "https://valbera.com/plans";
        public const string ShortcutsUrl = "https://valbera.com/docs/shortcuts";
        public const string HotkeysUrl = "https://valbera.com/docs/hotkeys";
        public const string TriggerFoldersUrl = "https://valbera.com/docs/trigger-folders";
        public const string CommandLineAliasesUrl = "https://valbera.com/docs/command-line-aliases";
        public const string CommandLineToolsUrl = "https://valbera.com/docs/command-line";
    }
}
