using Valbera.Core;
using System.CommandLine;
using System.CommandLine.Invocation;
using System.Net.Sockets;

namespace Valbera.CLI
{
    public enum LogLevel
    {
        Normal,
        Verbose,
        Quiet,
        Headless
    }

    /// <summary>
    /// The runner gives cloud consent for both Allowed and Forced; only Disallowed refuses.
    /// </summary>
    public enum CloudPolicy
    {
        Allowed,
        Disallowed,
        Forced
    }
}
