using System.IO;
using Valbera.Integration.Utils;

namespace Valbera.Integration
{
    /// <summary>A file as the file lists show it: its title (name without extension) and extension (without dot).</summary>
    public class ExtendedFileInfo
    {
        public ExtendedFileInfo(string fileName)
        {
            FileInfo = new FileInfo(fileName);
        }

        public FileInfo FileInfo { get; }
        public string FullName => FileInfo.FullName;
        public string DirectoryName => FileInfo.DirectoryName;
        public string Title => Path.GetFileNameWithoutExtension(FileInfo.Name);
        public string Extension => FileUtils.GetExtension(FileInfo);

        public static explicit operator FileInfo(ExtendedFileInfo info) => info?.FileInfo;
    }
}
