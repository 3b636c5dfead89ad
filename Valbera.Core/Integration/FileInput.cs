using System.IO;
using System.Threading.Tasks;

namespace Valbera.Integration
{
    /// <summary>
    /// One input file of a job: its path, its file type and the folder it keeps from the input's root.
    /// </summary>
    public class FileInput
    {
        public FileInput(string path, string fileTypeId, string folder, string tag = null)
        {
            Path = System.IO.Path.GetFullPath(path);
            FileTypeId = fileTypeId;
            Folder = folder;
            Tag = tag;
        }

        public string Path { get; }
        public string FileTypeId { get; }
        /// <summary>Relative folder kept from the input's root; null or empty for none.</summary>
        public string Folder { get; }
        public string Tag { get; }
        public FileInfo FileInfo => new FileInfo(Path);

        /// <summary>The local path of the file's content.</summary>
        public Task<string> GetContentPathAsync()
        {
            return Task.FromResult(Path);
        }
    }
}
