/*
 * One job: recipe path, input files, and the message file it came from.
 */
using System.Collections.Generic;

namespace JalreTix
{
    public class AgentMessage
    {
        public List<string> FileInputPaths { get; set; }
        public string RecipePath { get; set; }
        public string MessageFilePath { get; set; }
    }
}
