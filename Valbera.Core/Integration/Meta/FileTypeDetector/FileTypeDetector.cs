using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Valbera.Integration.Utils;

namespace Valbera.Integration.Meta.FileTypeDetector
{
    /// <summary>Recognises a file's type from its content, for files whose extension is missing, shared or wrong.</summary>
    public class FileTypeDetector
    {
        /// <summary>How much of the start of a file is read to tell text from binary content.</summary>
        private const int TextSampleLength = 8192;
        /// <summary>A text match only says "this is text", so it scores below any byte pattern.</summary>
        private const int TextScore = 1;

        public class FileTypeMatch
        {
            public FileType FileType { get; set; }
            public DefinitionMatch Match { get; set; }
        }

        public class DefinitionMatch
        {
            /// <summary>How strongly the content points at the type: the number of matched pattern bytes.</summary>
            public int Score { get; set; }
            /// <summary>The share of the type's definition that matched, 0 to 100.</summary>
            public int DefinitionMatchPercentage { get; set; }
        }

        /// <summary>The candidate types whose definition the file's content matches at least in part.</summary>
        public static async Task<List<FileTypeMatch>> MatchFileTypes(FileInfo fileInfo, List<FileType> fileTypes)
        {
            var length = fileTypes.SelectMany(t => t.Patterns).Select(p => p.Offset + p.Bytes.Length).DefaultIfEmpty(0).Max();
            var header = await ReadStartAsync(fileInfo, Math.Max(length, TextSampleLength));
            var isText = IsText(header);
            var matches = new List<FileTypeMatch>();
            foreach (var fileType in fileTypes)
            {
                var matched = fileType.Patterns.Where(p => p.Offset + p.Bytes.Length <= header.Length
                    && p.Bytes.Select((b, i) => header[p.Offset + i] == b).All(e => e)).ToList();
                int parts = fileType.Patterns.Count + (fileType.IsText ? 1 : 0);
                int matchedParts = matched.Count + (fileType.IsText && isText ? 1 : 0);
                if (matchedParts == 0)
                    continue;
                matches.Add(new FileTypeMatch
                {
                    FileType = fileType,
                    Match = new DefinitionMatch
                    {
                        Score = matched.Sum(p => p.Bytes.Length) + (fileType.IsText && isText ? TextScore : 0),
                        DefinitionMatchPercentage = matchedParts * 100 / parts
                    }
                });
            }
            return matches;
        }

        /// <summary>
        /// The type the content fully matches with the highest score, preferring the type of the file's own extension;
        /// null when none matches. Plain text does not overrule an extension of another type.
        /// </summary>
        public static async Task<FileType> GetBestMatch(FileInfo fileInfo, List<FileType> fileTypes)
        {
            var extension = FileUtils.GetExtension(fileInfo);
            var matches = (await MatchFileTypes(fileInfo, fileTypes))
                .Where(m => m.Match.DefinitionMatchPercentage == 100)
                .Where(m => extension == "" || m.FileType.Extension == extension || m.FileType.Patterns.Any())
                .OrderByDescending(m => m.FileType.Extension == extension)
                .ThenByDescending(m => m.Match.Score);
            return matches.FirstOrDefault()?.FileType;
        }

        private static async Task<byte[]> ReadStartAsync(FileInfo fileInfo, int length)
        {
            using var stream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, true);
            var buffer = new byte[Math.Min(length, stream.Length)];
            int read = 0, n;
            while (read < buffer.Length && (n = await stream.ReadAsync(buffer, read, buffer.Length - read)) > 0)
                read += n;
            return read == buffer.Length ? buffer : buffer.Take(read).ToArray();
        }

        /// <summary>Text has a Unicode byte-order mark, or no control characters other than white space.</summary>
        private static bool IsText(byte[] content)
        {
            if (content.Length == 0)
                return false;
            if (content.Length >= 2 && (content[0] == 0xFF && content[1] == 0xFE || content[0] == 0xFE && content[1] == 0xFF)
                || content.Length >= 3 && content[0] == 0xEF && content[1] == 0xBB && content[2] == 0xBF)
                return true;
            return content.All(b => b >= 0x20 || b == '\t' || b == '\n' || b == '\r' || b == '\f' || b == 0x1B);
        }
    }
}
