using System.Collections.Generic;

namespace Valbera.Integration.Meta
{
    /// <summary>A known file type and how it is recognised from content.</summary>
    public class FileType
    {
        public string Id { get; set; }
        /// <summary>The usual extension, in lower case without its dot.</summary>
        public string Extension { get; set; }
        public string Title { get; set; }
        /// <summary>Byte sequences that all appear at their offsets in a file of this type.</summary>
        public List<(int Offset, byte[] Bytes)> Patterns { get; } = new List<(int Offset, byte[] Bytes)>();
        /// <summary>Files of this type are plain text.</summary>
        public bool IsText { get; set; }
    }
}
