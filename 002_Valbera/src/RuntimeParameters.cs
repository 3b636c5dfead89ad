/*
 * Holds the settings one run of the application is started with: window size and scale, a plugin,
 * recipe or command to load or run, output settings, parameter values and input files. It has no
 * logic of its own.
 */
using System.Collections.Generic;
using Valbera.Core;

namespace Valbera
{
    public class RuntimeParameters
    {
        public string LoadPlugin { get; set; }
        public bool SuppressUpdate { get; set; }
        public int? UiWidth { get; set; }
        public int? UiHeight { get; set; }
        public bool ForceCloud { get; set; }
        public bool Run { get; set; }
        public bool RunInAgent { get; set; }
        public bool AllowMultipleInstance { get; set; }
        /// <summary>
        /// Defaults to a scale of 1 rather than the zero a double would otherwise default to.
        /// </summary>
        public double UiScale { get; set; } = 1;
        public bool DebugReload { get; set; }
        public bool DebugAttach { get; set; }
        public string BlueprintUrl { get; set; }
        public string Recipe { get; set; }
        public string Command { get; set; }

        /// <summary>
        /// These output settings have internal setters, so only code inside this assembly can
        /// assign them.
        /// </summary>
        public string OutputPathTemplate { get; internal set; }
        public string OutputDirectory { get; internal set; }
        /// <summary>
        /// Unless set, name conflicts are resolved by using the next available filename.
        /// </summary>
        public OutputFileNameConflictStrategies OutputFileNameConflictStrategy { get; internal set; } = OutputFileNameConflictStrategies.UseNextAvailableFilename;
        public Dictionary<string, object> Parameters { get; internal set; }
        /// <summary>
        /// Starts as an empty list, so callers can add files without a null check.
        /// </summary>
        public List<string> Files { get; set; } = new();
    }
}
