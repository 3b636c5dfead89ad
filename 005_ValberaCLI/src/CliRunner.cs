/*
 * Adapts the shared job runner to the console. The base runner raises job events, and this class
 * records each job as a CliJobResult and drives one progress bar per job. Run must be given the
 * job count before jobs start, because UpdateJob indexes both Results and the bar array by the
 * job's Order. Questions that would need a user are answered from the arguments without prompting:
 * existing files are replaced, and cloud use follows the cloud policy.
 */
using Valbera.CLI.Progress;
using Valbera.Core;
using Valbera.Integration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Exceptionless;

namespace Valbera.CLI
{
    public class CliRunner : AbstractRunner
    {
        readonly CliArguments _arguments;

        ProgressBarManager _progressBarManager;
        ProgressBarManager.ProgressBar[] _jobsProgressBars;

        /// <summary>
        /// Filled in CreateJob order. UpdateJob treats a job's Order as its position in this list,
        /// so jobs must be created in ascending Order starting at 0.
        /// </summary>
        public List<CliJobResult> Results = new List<CliJobResult>();

        public CliRunner(Guid activationId, string clientName, RunModel model, Solution solution, ParameterModel parameterModel, CliArguments arguments) : base(activationId, clientName, model, solution, parameterModel)
        {
            _arguments = arguments;
        }

        public Task Run(ProgressBarManager progressBarManager, int jobCount)
        {
            _progressBarManager = progressBarManager;
            // One slot per job, indexed by Order; a slot stays null until its job reaches
            // Processing.
            _jobsProgressBars = new ProgressBarManager.ProgressBar[jobCount];

            return base.Run();
        }

        public override void CreateJob(JobViewModel model)
        {
            var job = new CliJobResult()
            {
                Order = model.Order,
                InputFiles = new List<string>(model.InputFiles.Select(e => e.FileInfo.FullName))
            };
            Results.Add(job);
        }
        
        public override void UpdateJob(JobViewModel model, PropertyChangedEventArgs args)
        {
            // Looks up the job by Order, relying on the position rule of Results.
            var job = Results[model.Order];

            switch (args.PropertyName)
            {
                case nameof(model.State):
                    job.State = model.State;
                    // Entering Processing spawns the bar, labelled with the input file names.
                    // Because bars are created only here, the Success, Failed and Report calls
                    // below require that this state came first.
                    if (model.State == JobStates.Processing)
                    {
                        _jobsProgressBars[model.Order] = _progressBarManager.Spawn(model.InputFiles.Select(e => e.FileInfo.Name).ToArray());
                    }
                    else if (model.State == JobStates.Ready || model.State == JobStates.Processing || model.State == JobStates.Cancelled)
                    {
                        // Ready and Cancelled leave the bar untouched.
                        break;
                    }
                    else if (model.State == JobStates.Succeeded)
                    {
                        // Finishes the bar and shows the output file names as a second column.
                        _jobsProgressBars[model.Order].Success(model.OutputFiles.Select(e => e.FileInfo.Name).ToArray());
                    }
                    else
                    {
                        // Any other state is shown as a failure with FailedMessage.
                        _jobsProgressBars[model.Order].Failed(model.FailedMessage);
                    }
                    break;
                case nameof(model.OutputFiles):
                    // Appends only the names beyond those already recorded, so repeated
                    // notifications of a growing list add no duplicates: with 2 stored and 3
                    // reported, only the third is added.
                    job.OutputFiles.AddRange(model.OutputFiles.Skip(job.OutputFiles.Count).Select(e => e.FileInfo.FullName));
                    break;
                case nameof(model.Progress):
                    _jobsProgressBars[model.Order].Report(model.Progress);
                    break;
                case nameof(model.Exception):
                    job.Exception = model.Exception;
                    break;
            }
        }
        public override DialogOption AskShouldReplaceIfFileExists(FileInfo fileInfo)
        {
            // Always answers Yes, so existing output files are replaced without asking.
            return DialogOption.Yes;
        }

        public override bool AskForCloudConsent()
        {
            // Allowed and Forced both count as consent; only Disallowed refuses.
            return _arguments.CloudPolicy != CloudPolicy.Disallowed;
        }

        public override void ReportException(Exception ex, Guid sessionId)
        {
            // Sends the exception to Exceptionless and also shows it in the form chosen by the log
            // level in the arguments.
            ex.ToExceptionless().Submit();
            AlertHelpers.ShowException(ex, _arguments);
        }

        public override async Task<string> ReportSkillRequestFailed(Exception ex, SkillRequest request, IProgress<int> progress)
        {
            // Shows the error and returns no string; the progress argument is never reported to.
            AlertHelpers.ShowException(ex, _arguments);
            return null;
        }
    }
}
