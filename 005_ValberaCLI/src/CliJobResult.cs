using System;
using System.Collections.Generic;
using Valbera.Core;

namespace Valbera.CLI
{
    /// <summary>
    /// One job of a CLI run, as printed for the tray agent in headless mode.
    /// </summary>
    public class CliJobResult
    {
        public int Order { get; set; }
        public List<string> InputFiles { get; set; } = new List<string>();
        public List<string> OutputFiles { get; set; } = new List<string>();
        public JobStates State { get; set; }
        public Exception Exception { get; set; }
    }
}
