using System;

namespace Valbera.Core
{
    /// <summary>Tells whether the program runs as a Windows Store package.</summary>
    public static class StoreHelper
    {
        /// <summary>Store packages are installed under a "WindowsApps" folder.</summary>
        public static bool IsWindowsStore { get; } = AppDomain.CurrentDomain.BaseDirectory.IndexOf("\\WindowsApps\\", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>The arguments of a Store start; a packaged start passes them as a desktop start does.</summary>
        public static string[] GetStartupArguments(string[] args)
        {
            return args;
        }
    }
}
