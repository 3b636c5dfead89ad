using System;
using System.IO;

namespace Valbera.Integration
{
    public static class IntegrationUtils
    {
        /// <summary>The program's temporary folder, ending in a directory separator; created if missing.</summary>
        public static string GetTempDirectoryPath()
        {
            var path = Path.Combine(Path.GetTempPath(), "Valbera") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>A path in a new folder of the temporary folder for a file with the given name and extension.</summary>
        public static string GetNamedTempFilePath(string name, string extension)
        {
            var directory = Path.Combine(GetTempDirectoryPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            return Path.Combine(directory, name + "." + extension);
        }

        public static string GetDesktopDirectoryPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        }
    }
}
