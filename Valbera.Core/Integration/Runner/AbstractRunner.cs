/*
 * Prepare registers a licence session and unpacks the skill; Run then creates every job view for
 * the front end and runs the jobs in order. Each job asks for cloud consent at most once per
 * runner and calls the skill off the UI thread. It also hands the skill a callback that turns an
 * extension into an output path through the template and the conflict strategy. Failures, skips
 * and cancellations end in the job's state. A Cancel answer to the overwrite question sets a flag
 * that cancels every later job.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Valbera.Core;
using Valbera.Core.PathTemplates;
using Valbera.Core.Plugins.Manifests.Parameters;

namespace Valbera.Integration
{
    /// <summary>
    /// Runs a solution's jobs one after another and writes their outputs; the front end (GUI or CLI) shows the
    /// jobs and answers the questions. A failed job never stops the run.
    /// </summary>
    public abstract class AbstractRunner
    {
        protected RunModel _model;
        private readonly Guid _activationId;
        private readonly string _clientName;
        private readonly Solution _solution;
        private readonly ParameterModel _parameterModel;
        private AbstractSkill _skill;
        /// <summary>
        /// Stays Guid.Empty when Run is called without Prepare; every job and request then carries
        /// that value.
        /// </summary>
        private Guid _sessionId;
        /// <summary>
        /// Null until the first cloud-skill job asks; that answer is reused for every later job of
        /// this runner.
        /// </summary>
        private bool? _cloudConsent;
        /// <summary>
        /// Set only by a Cancel answer in GetOutputPath; every job that starts afterwards ends
        /// Cancelled.
        /// </summary>
        private bool _cancelled;

        protected AbstractRunner(Guid activationId, string clientName, RunModel model, Solution solution, ParameterModel parameterModel)
        {
            _activationId = activationId;
            _clientName = clientName;
            _model = model;
            _solution = solution;
            _parameterModel = parameterModel;
        }

        public abstract void CreateJob(JobViewModel model);
        public abstract void UpdateJob(JobViewModel model, PropertyChangedEventArgs args);
        public abstract DialogOption AskShouldReplaceIfFileExists(FileInfo fileInfo);
        public abstract bool AskForCloudConsent();
        public abstract void ReportException(Exception ex, Guid sessionId);
        /// <summary>Returns the path of an output that replaces the failed one, or null.</summary>
        public abstract Task<string> ReportSkillRequestFailed(Exception ex, SkillRequest request, IProgress<int> progress);

        /// <summary>
        /// The errors of the skill's parameters that the model sets.
        /// </summary>
        public List<ParameterValidationInfo> Validate(ParameterModel parameterModel)
        {
            // Only parameters present in the model are checked, so unset ones give no errors; each
            // reads its value from the model before it validates.
            var parameters = _solution.Manifest.Parameters.Where(e => parameterModel.Dictionary.ContainsKey(e.Id)).ToList();
            parameters.ForEach(e => e.ReadValues(parameterModel));
            return parameters.SelectMany(e => e.Validate()).ToList();
        }

        /// <summary>
        /// Registers the skill session with the licence service (which prices and allows it), then gets the skill
        /// and unpacks its resources.
        /// </summary>
        public async Task Prepare(IProgress<int> progress)
        {
            // The session is registered with the number of jobs, before the skill is fetched.
            _sessionId = await ActivationHelper.GetLicenseService().RegisterSkillSessionAsync(_activationId, _clientName, _solution.SkillId, _solution.Jobs.Count);
            await PrepareSkillAsync(progress);
        }

        private async Task PrepareSkillAsync(IProgress<int> progress)
        {
            _skill = await _solution.Manifest.GetSkillAsync();
            await _skill.PrepareResources(CancellationToken.None, progress);
        }

        public async Task Run()
        {
            // Run also works without Prepare: the skill is fetched with a discarded progress and
            // no session is registered.
            if (_skill == null)
                await PrepareSkillAsync(new Progress<int>());
            var jobs = _solution.Jobs.Select((inputs, i) => new JobViewModel { Order = i, InputFiles = inputs, SessionId = _sessionId }).ToList();
            foreach (var job in jobs)
            {
                CreateJob(job);
                // The handler is attached after CreateJob, so UpdateJob only sees changes made
                // while the jobs run.
                job.PropertyChanged += (sender, args) => UpdateJob(job, args);
            }
            // Jobs run one at a time in order; skill and output failures are caught inside RunJob,
            // so they do not stop the loop.
            foreach (var job in jobs)
                await RunJob(job);
        }

        private async Task RunJob(JobViewModel job)
        {
            var token = job.CancellationTokenSource.Token;
            if (_cancelled || token.IsCancellationRequested)
            {
                job.State = JobStates.Cancelled;
                return;
            }
            // ??= asks only when no answer is stored; a refusal cancels this and every later job
            // of the cloud skill with the same message.
            if (_solution.Manifest.GetIsCloudSkill() && !(_cloudConsent ??= AskForCloudConsent()))
            {
                job.FailedMessage = "The files may not be uploaded to run this skill.";
                job.State = JobStates.Cancelled;
                return;
            }
            job.State = JobStates.Processing;
            var progress = new JobProgress(job);
            // Built only for ReportSkillRequestFailed; the skill itself gets the inputs and model
            // directly.
            var request = new SkillRequest { Input = job.InputFiles, Model = _parameterModel, SkillId = _solution.SkillId, SessionId = _sessionId };
            IList<string> outputs;
            // The skill calls the path callback once per output with its extension;
            // OutputSkippedException and OperationCanceledException thrown by GetOutputPath come
            // back through the skill and are caught below.
            try
            {
                // Off the caller's (UI) thread, so the front end stays responsive and can abort.
                outputs = await Task.Run(() => _skill.ProcessAsync(job.InputFiles, _parameterModel, extension => MarkIfInTriggerFolder(GetOutputPath(job, extension)), progress, token));
            }
            catch (OutputSkippedException ex)
            {
                job.FailedMessage = ex.Message;
                job.State = JobStates.Skipped;
                return;
            }
            catch (OperationCanceledException) when (_cancelled || token.IsCancellationRequested)
            {
                job.State = JobStates.Cancelled;
                return;
            }
            catch (Exception ex)
            {
                // Also reached by an OperationCanceledException when no cancel was requested. The
                // front end may return a replacement output path, which then gets the same checks
                // as the skill's outputs.
                var replacement = await ReportSkillRequestFailed(ex, request, progress);
                if (replacement == null)
                {
                    Fail(job, ex);
                    return;
                }
                outputs = new[] { replacement };
            }
            try
            {
                foreach (var output in outputs)
                {
                    // Each output must exist on disk; a missing one fails the job, while outputs
                    // already added stay in OutputFiles.
                    if (!File.Exists(output))
                        throw new FileNotFoundException($"The skill did not write '{output}'.", output);
                    var input = job.InputFiles.First();
                    // Every output takes the first input's folder and tag, so it keeps that
                    // input's relative location. Its type id is the raw extension, e.g. "out.PNG"
                    // gives "PNG".
                    job.AddOutputFile(new FileInput(output, Path.GetExtension(output).TrimStart('.'), input.Folder, input.Tag));
                }
                // Progress reaches 100 before State turns Succeeded, so listeners see the final
                // state last.
                job.Progress = 100;
                job.State = JobStates.Succeeded;
            }
            catch (Exception ex)
            {
                // Only errors while collecting outputs go to ReportException; skill errors went to
                // ReportSkillRequestFailed.
                ReportException(ex, _sessionId);
                Fail(job, ex);
            }
        }

        private static void Fail(JobViewModel job, Exception ex)
        {
            // Exception and message are set before State, so a listener reacting to the state
            // change can read both.
            job.Exception = ex;
            job.FailedMessage = ex.Message;
            job.State = JobStates.Failed;
        }

        /// <summary>
        /// The output path for the job's first input: the path template in the output directory (the input's own
        /// folder for &lt;Directory&gt;), then the conflict strategy when the file exists.
        /// </summary>
        private string GetOutputPath(JobViewModel job, string extension)
        {
            var input = job.InputFiles.First();
            // The token matches regardless of case; e.g. with OutputDirectory equal to the token
            // and input "C:\a\b.png", the directory is "C:\a".
            var directory = string.Equals(_model.OutputDirectory, PathTemplateParserConstants.OutputDirectoryToken, StringComparison.InvariantCultureIgnoreCase)
                ? Path.GetDirectoryName(input.Path)
                : _model.OutputDirectory;
            // GetFullPath resolves relative parts of the formatted template. The template may add
            // subfolders, which CreateDirectory makes before the existence check.
            var path = Path.GetFullPath(Path.Combine(directory, _model.PathTemplate.Format(input, extension)));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (!File.Exists(path))
                return path;
            switch (_model.OutputFileNameConflictStrategy)
            {
                // Overwrite returns the existing path unchanged.
                case OutputFileNameConflictStrategies.Overwrite:
                    return path;
                case OutputFileNameConflictStrategies.UseNextAvailableFilename:
                    // E.g. an existing "x.png" becomes "x (1).png", or "x (2).png" if that also
                    // exists.
                    return IntegrationUtils.GetNextAvailablePath(path);
                case OutputFileNameConflictStrategies.Warn:
                    switch (AskShouldReplaceIfFileExists(new FileInfo(path)))
                    {
                        case DialogOption.Yes:
                            return path;
                        case DialogOption.Cancel:
                            // The flag makes every following job Cancelled; the exception leaves
                            // through the skill, and RunJob's filtered catch ends this job
                            // Cancelled.
                            _cancelled = true;
                            throw new OperationCanceledException();
                    }
                    // A No answer, like any strategy value not handled above, skips this output.
                    break;
            }
            throw new OutputSkippedException($"'{path}' already exists.");
        }

        /// <summary>
        /// An output written into a trigger folder (folders.xml) is first marked by "&lt;output&gt;.lock", which
        /// the agent consumes instead of starting a job on the output.
        /// </summary>
        private static string MarkIfInTriggerFolder(string path)
        {
            // folders.xml is read again for each output path; when it is missing nothing is
            // marked.
            var config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valbera", "folders.xml");
            // The folder gets a trailing separator before the prefix test, so "C:\In" matches
            // "C:\In\a.png" but not "C:\Inbox\a.png"; empty Path attributes are ignored.
            if (File.Exists(config) && XElement.Load(config).Elements("Folder").Any(e => (string)e.Attribute("Path") is string folder && folder.Length > 0
                && path.StartsWith(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase)))
                File.WriteAllText(path + ".lock", "");
            return path;
        }

        /// <summary>
        /// Thrown only by GetOutputPath; RunJob turns it into a Skipped job carrying its message.
        /// </summary>
        private class OutputSkippedException : Exception
        {
            public OutputSkippedException(string message) : base(message)
            {
            }
        }

        /// <summary>Reports synchronously, so progress never arrives after the job's final state.</summary>
        private class JobProgress : IProgress<int>
        {
            private readonly JobViewModel _job;

            public JobProgress(JobViewModel job)
            {
                _job = job;
            }

            /// <summary>
            /// The setter raises PropertyChanged on the thread the skill reports from, so UpdateJob
            /// may run off the UI thread.
            /// </summary>
            public void Report(int value) => _job.Progress = value;
        }
    }
}
