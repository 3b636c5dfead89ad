/*
 * Turns the CLI's Job elements into results, each read from Order, State and ExceptionMessage
 * attributes and from File lists under InputFiles and OutputFiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace JalreTix
{
    public class CliJobResult
    {
        public int Order { get; set; }
        public List<string> InputFiles { get; set; }
        public List<string> OutputFiles { get; set; } = new List<string>();
        public JobStates State { get; set; }
        public string ExceptionMessage { get; set; }
    }

    public static class CliJobResultHelper
    {
        public static List<CliJobResult> Deserialize(XElement xJobs)
        {
            // A missing Order becomes 0 and a missing State is parsed as the name Unknown; a
            // non-numeric Order or an unknown State name throws to the caller, and an absent
            // OutputFiles element leaves null, not the empty list.
            return xJobs.Elements("Job").Select(e => new CliJobResult
            {
                Order = Int32.Parse(e.Attribute("Order")?.Value ?? "0"),
                ExceptionMessage = e.Attribute("ExceptionMessage")?.Value,
                State = (JobStates)Enum.Parse(typeof(JobStates), e.Attribute("State")?.Value ?? "Unknown"),
                InputFiles = e.Element("InputFiles")?.Elements("File").Select(f => f.Value).ToList(),
                OutputFiles = e.Element("OutputFiles")?.Elements("File").Select(f => f.Value).ToList(),
            } ).ToList();
        }
    }
}
