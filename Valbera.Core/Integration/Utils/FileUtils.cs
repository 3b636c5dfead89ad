using System.IO;

namespace Valbera.Integration.Utils
{
    public static class FileUtils
    {
        /// <summary>True when a file can be created in the directory (probed with a temporary file).</summary>
        public static bool IsDirectoryWritable(string dirPath)
        {
            try
            {
                using (File.Create(Path.Combine(dirPath, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>The extension in lower case without its dot; "" when there is none.</summary>
        public static string GetExtension(string fileName)
        {
            return (Path.GetExtension(fileName) ?? "").TrimStart('.').ToLowerInvariant();
        }

        public static string GetExtension(FileInfo fileInfo)
        {
            return GetExtension(fileInfo.Name);
        }
    }
}
