using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Valbera.Tests
{
    internal static class TestEnvironment
    {
        /// <summary>
        /// The collection of the tests that share the agent's files in the application-data folder and the
        /// engine's temp folder (which the CLI clears), so they don't run at the same time.
        /// </summary>
        public const string SharedFiles = "shared files";

        /// <summary>The user's application-data folder, private to this test run.</summary>
        public static string AppData { get; private set; }

        [ModuleInitializer]
        internal static void Init()
        {
            AppData = Path.Combine(Path.GetTempPath(), "valbera-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(AppData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
            // Mono keeps user settings under the data folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", AppData);
        }

        public static string NewFolder()
        {
            var path = Path.Combine(AppData, "work", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
