/*
 * Turns a run's job results into one XML string for the tray agent. Serialize builds a Jobs
 * element with one Job per result, and GetAgentState maps each engine state to the name the agent
 * uses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Valbera.Core;

namespace Valbera.CLI
{
    /// <summary>
    /// Writes the results as the tray agent reads them:
    /// &lt;Jobs&gt;&lt;Job Order State ExceptionMessage&gt;&lt;InputFiles&gt;&lt;File/&gt;…&lt;/InputFiles&gt;&lt;OutputFiles&gt;…&lt;/OutputFiles&gt;&lt;/Job&gt;&lt;/Jobs&gt;,
    /// with the state named as the agent's JobStates names it.
    /// </summary>
    public static class CliJobResultSerializer
    {
        public static string Serialize(List<CliJobResult> results)
        {
            AlertHelpers.HasResults = true;
            // XElement drops null content, so a job without an exception gets no ExceptionMessage
            // attribute, and an empty result list gives an empty Jobs element.
            return new XElement("Jobs", results.Select(e => new XElement("Job",
                new XAttribute("Order", e.Order),
                new XAttribute("State", GetAgentState(e.State)),
                e.Exception != null ? new XAttribute("ExceptionMessage", e.Exception.Message) : null,
                new XElement("InputFiles", e.InputFiles.Select(f => new XElement("File", f))),
                new XElement("OutputFiles", e.OutputFiles.Select(f => new XElement("File", f)))))).ToString();
        }

        /// <summary>
        /// Any state not listed here falls through to Waiting.
        /// </summary>
        private static string GetAgentState(JobStates state) => state switch
        {
            JobStates.Succeeded => "Done",
            JobStates.Failed => "Failed",
            JobStates.Cancelled => "Aborted",
            JobStates.Skipped => "Skipped",
            JobStates.Processing => "InProgress",
            _ => "Waiting"
        };
    }
}
