/*
 * Runs one job by starting valberacli.exe hidden with the recipe and the quoted input paths, reads
 * its standard output as XML, and reports start, success or failure through the ToasterManager.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace JalreTix
{
    public class Executor
    {
        public async Task ExecuteAsync(AgentMessage message, ToasterManager toasterManager, CancellationToken ct = default)
        {
            var recipeName = Utils.GetRecipeName(message.RecipePath);

            StringBuilder sb = new StringBuilder();
            // Each input path is wrapped in double quotes and the list joined by spaces after -i,
            // e.g. -i "a.png" "b.png".
            sb.Append($@"--loglevel Headless --recipe ""{message.RecipePath}"" -i ");
            sb.Append(string.Join(" ", message.FileInputPaths.Select(e => $"\"{e}\"").ToArray()));

            var dir = Utils.GetCliDirectory();

            var startInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(dir,  "valberacli.exe"),
                Arguments = sb.ToString(),
                UseShellExecute = false,
                RedirectStandardError = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                WorkingDirectory = dir
            };

            var aborted = false;
            var stdOutput = new StringBuilder();

            toasterManager.StartedToaster(recipeName, message.FileInputPaths);

            using (var process = Process.Start(startInfo))
            {
                process.EnableRaisingEvents = true;
                // If ct is already cancelled, this callback runs at once, so aborted is set before
                // the wait below; Kill on a process that has already exited throws
                // InvalidOperationException, which is ignored.
                ct.Register(() =>
                {
                    aborted = true;
                    try
                    {
                        process.Kill();
                    }
                    catch (InvalidOperationException) { }
                });

                process.OutputDataReceived += (sender, eventArgs) =>
                {
                    if (eventArgs.Data != null)
                        stdOutput.AppendLine(eventArgs.Data);
                };

                process.BeginOutputReadLine();

                if (!aborted)
                {
                    // Cancelling ct kills the process and leaves the method with an exception
                    // before any result toast.
                    await Task.Run(() =>
                    {
                        // The parameterless WaitForExit also waits until redirected output has
                        // been read to its end, so stdOutput is complete afterwards.
                        process.WaitForExit();
                    }, ct);
                }
                ct.ThrowIfCancellationRequested();

                try
                {
                    // Output must be one XML document; empty or partial output, a root named
                    // Error, or a parse error in the job list all end in a failed toast rather
                    // than an exception.
                    var xmlRoot = XElement.Parse(stdOutput.ToString());

                    if (xmlRoot.Name == "Error")
                    {
                        toasterManager.FailedToaster(recipeName, xmlRoot.Attribute("Message")?.Value);
                    }
                    else
                    {
                        // Any other root is read for its Job children.
                        var results = CliJobResultHelper.Deserialize(xmlRoot);
                        toasterManager.FinishedToaster(recipeName, results);
                    }
                }
                catch (Exception e)
                {
                    toasterManager.FailedToaster(recipeName, e.Message);
                }
            }
        }

    }
}
