/*
 * Gathers facts about this installation and process for other code to use: a per-installation key
 * kept in the settings, the entry program's name and version, a user agent built from them, the
 * machine name, whether a debugger is attached, and files under the program's folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Valbera.Core.Properties;

namespace Valbera.Core
{
    public static class CoreUtils
    {
        /// <summary>This installation's key, made once and kept in the settings.</summary>
        public static Lazy<string> ClientKey { get; } = new Lazy<string>(() =>
        {
            // The key is made and saved on first use when the settings hold none, so later runs
            // read the same value; Lazy keeps it for the rest of the process.
            if (string.IsNullOrEmpty(Settings.Default.ClientKey))
            {
                Settings.Default.ClientKey = Guid.NewGuid().ToString();
                Settings.Default.Save();
            }
            return Settings.Default.ClientKey;
        });

        /// <summary>The running program's name ("valbera", "valberacli").</summary>
        public static string GetClientName()
        {
            // Falls back to this library's own assembly when there is no entry assembly.
            return (Assembly.GetEntryAssembly() ?? typeof(CoreUtils).Assembly).GetName().Name;
        }

        public static Version GetApplicationVersion()
        {
            return (Assembly.GetEntryAssembly() ?? typeof(CoreUtils).Assembly).GetName().Version;
        }

        public static string GetUserAgent()
        {
            return $"{Resources.ApplicationName}/{GetApplicationVersion()} ({GetClientName()}; {Environment.OSVersion})";
        }

        public static string GetMachineName()
        {
            return Environment.MachineName;
        }

        public static bool IsDebugMode()
        {
            return Debugger.IsAttached;
        }

        /// <summary>A file in the program's folder.</summary>
        public static FileInfo ResolveInRoot(string relativePath)
        {
            return new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath));
        }
    }
}
