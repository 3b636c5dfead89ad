/*
 * Immutable description of a file to add as input: its name, type id, folder and tag, set once in
 * the constructor.
 */
namespace Valbera.UI.ViewModels
{
    public class AddInputFile
    {
        public AddInputFile(string fileName, string fileTypeId, string folder,string tag)
        {
            FileName = fileName;
            FileTypeId = fileTypeId;
            Folder = folder;
            Tag = tag;
        }

        public string FileName { get; }
        public string FileTypeId { get; }
        public string Folder { get; }
        public string Tag { get; }

        public static AddInputFile ForUnknownFileType(string fileName, string folder,string tag)
        {
            // An unknown type is marked by an empty FileTypeId rather than null.
            return new AddInputFile(fileName, string.Empty, folder, tag);
        }
    }
}
