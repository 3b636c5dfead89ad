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

        /// <summary>
        /// A free path directly in the temporary folder for a file with the given name and extension (without dot,
        /// may be empty): "Clipboard.png", else "Clipboard (1).png", …
        /// </summary>
        public static string GetNamedTempFilePath(string name, string extension)
        {
            return GetNextAvailablePath(Path.Combine(GetTempDirectoryPath(), string.IsNullOrEmpty(extension) ? name : name + "." + extension));
        }

        /// <summary>The path if no file is there, else the first free one of "a (1).png", "a (2).png", …</summary>
        public static string GetNextAvailablePath(string path)
        {
            var directory = Path.GetDirectoryName(path);
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);
            for (var i = 1; File.Exists(path); i++)
                path = Path.Combine(directory, $"{name} ({i}){extension}");
            return path;
        }

        public static string GetDesktopDirectoryPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        }
    }
}
