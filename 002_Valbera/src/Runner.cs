/*
 * Connects the run engine in AbstractRunner to the WPF main window. The constructor derives the
 * run settings from the view model, CreateJob adds one UI job per engine job, and UpdateJob copies
 * later property changes onto that UI job, found by its Order used as a list index. The class also
 * answers the engine's questions, such as overwrite prompts and cloud consent, with dialogs, and
 * turns failures into alerts and Exceptionless reports. A shared lock and flag let the error
 * dialog that offers the concierge appear only once per Runner, whichever of the two reporting
 * methods gets there first.
 */
using Valbera.API.Exceptions;
using Valbera.Core;
using Valbera.Core.PathTemplates;
using Valbera.Integration;
using Valbera.Integration.Exceptions;
using Valbera.Integration.Meta;
using Valbera.Integration.Meta.FileTypeDetector;
using Valbera.Integration.Utils;
using Valbera.UI;
using Valbera.UI.ViewModels;
using CroplandWpf.Components;
using CroplandWpf.MVVM;
using Exceptionless;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Valbera.Core.Extensions;
using IO = System.IO;
using MessageBoxButton = CroplandWpf.Components.MessageBoxButton;

namespace Valbera
{
    public class Runner : AbstractRunner
    {
        private readonly UIMainWindowViewModel _viewModel;
        /// <summary>
        /// Guards _hasShowException, because both reporting methods read and set it and may be
        /// called from different threads.
        /// </summary>
        private readonly object _reportSkillRequestFailedLock = new();
        /// <summary>
        /// Set once the concierge error dialog has been shown; nothing here clears it, so later
        /// failures are reported without a dialog.
        /// </summary>
        private bool _hasShowException = false;

        public Runner(UIMainWindowViewModel viewModel, Solution solution, ParameterModel parameterModel) : base(SettingsHelper.Activation.ActivationId, CoreUtils.GetClientName(), GetRunModel(viewModel, parameterModel), solution, parameterModel)
        {
            _viewModel = viewModel;
        }

        private static RunModel GetRunModel(UIMainWindowViewModel viewModel, ParameterModel parameterModel)
        {
            // Falls back to the built-in default template when the view model has none, so the
            // parser always receives a template.
            var pathTemplate = viewModel.OutputPathTemplate ?? Core.Properties.Resources.DefaultPathTemplate;
            return new RunModel()
            {
                CommandText = viewModel.LastCommandText,
                OutputDirectory = viewModel.OutputDirectory,
                OutputFileNameConflictStrategy = viewModel.OutputFileNameConflictStrategy,
                PathTemplate = new PathTemplateParser().Parse(pathTemplate)
            };
        }

        public override void CreateJob(JobViewModel model)
        {
            // The UI job shares the engine job's CancellationTokenSource, so OnAbort cancels the
            // engine job directly.
            var job = new UIJobViewModel()
            {
                CreditCost = model.CreditCost,
                InputFiles = new(model.InputFiles.Select(e => new UIJobFileViewModel(e.FileInfo, e.Tag))),
                OutputFiles = new(),
                CancellationTokenSource = model.CancellationTokenSource,
                FailedFile = null,
                FailedMessage = null,
                OnFileMenu = new DelegateCommand(_OnFileMenu),
                OnAbort = new DelegateCommand(p => model.CancellationTokenSource.Cancel()),
                OnShowError = new DelegateCommand(_OnShowError),
                Order = model.Order,
                Progress = model.Progress,
                SessionId = model.SessionId
            };

            // UpdateJob looks jobs up with Jobs[model.Order], so entries must be added in Order
            // sequence starting from zero.
            _viewModel.Jobs.Add(job);
            _viewModel.JobsCount++;
        }

        private void _OnShowError(object p)
        {
            // The command parameter must be the UIJobViewModel itself; any other object makes the
            // cast throw.
            var job = (UIJobViewModel)p;
            var firstFile = job.InputFiles.FirstOrDefault();
            // Passes the first input file's path, or null when the job has no inputs.
            AlertHelpers.ShowOpenConciergeOnSkillException(job.Exception, firstFile?.FullName, job.SessionId, _model.CommandText);
        }

        /// <summary>
        /// Builds a new context menu on every call. The clicked element's Tag, which the click
        /// handlers cast to FileInfo, is copied onto each item so they know which output file to
        /// act on.
        /// </summary>
        private void _OnFileMenu(object p)
        {
            // The parameter must be a FrameworkElement that carries an output FileInfo in its Tag.
            var border = p as FrameworkElement;
            var menu = new ContextMenu();
            var openMenuItem = new MenuItem()
            {
                Header = "Open",
                Tag = border.Tag
            };
            openMenuItem.Click += _OpenMenuItem_Click;
            menu.Items.Add(openMenuItem);
            var openFolderMenuItem = new MenuItem()
            {
                Header = "Open Folder",
                Tag = border.Tag
            };
            openFolderMenuItem.Click += _OpenFolderMenuItem_Click;
            menu.Items.Add(openFolderMenuItem);
            var convertMenuItem = new MenuItem()
            {
                Header = "Convert with Valbera",
                Tag = border.Tag
            };
            convertMenuItem.Click += _ConvertMenuItem_Click;
            menu.Items.Add(convertMenuItem);
            menu.PlacementTarget = border;
            menu.IsOpen = true;
        }

        private void _ConvertMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var outputFileInfo = (IO.FileInfo)((MenuItem)sender).Tag;
            // The file may have been deleted or moved since the job finished; in that case the
            // click does nothing.
            if (outputFileInfo.Exists)
            {
                // Passes the output file as a one-element array to the view model's OnReset
                // command.
                _viewModel.OnReset.Execute(new[] { outputFileInfo });
            }
        }

        private void _OpenFolderMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var outputFileInfo = (IO.FileInfo)((MenuItem)sender).Tag;
            if (outputFileInfo.Exists)
            {
                ApplicationUtils.OpenFolderWithFileSelected(outputFileInfo);
            }
        }

        private void _OpenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var outputFileInfo = (IO.FileInfo)((MenuItem)sender).Tag;
            if (outputFileInfo.Exists)
            {
                ApplicationUtils.OpenFile(outputFileInfo);
            }
        }

        public override void UpdateJob(JobViewModel model, PropertyChangedEventArgs args)
        {
            // Engine notifications can arrive off the UI thread, so the update runs synchronously
            // on the application dispatcher; if there is no dispatcher, the change is dropped.
            if (System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // For example, an update for Order 3 that arrives while Jobs holds three
                    // entries (0 to 2) is ignored, because CreateJob has not yet added that job.
                    if (_viewModel.Jobs.Count <= model.Order)
                    {
                        // It might not have been created yet.
                        return;
                    }
                    var job = _viewModel.Jobs[model.Order];
                    switch (args.PropertyName)
                    {
                        case nameof(model.CreditCost):
                            job.CreditCost = model.CreditCost;
                            break;

                        case nameof(model.SolutionId):
                            job.SolutionId = model.SolutionId;
                            break;

                        case nameof(model.State):
                            job.State = model.State;
                            // Any state outside the four in-progress states counts as finished.
                            // Succeeded raises both JobsFinished and JobsDone, while any other
                            // final state raises only JobsFinished.
                            switch (model.State)
                            {
                                case JobStates.Pending:
                                case JobStates.Running:
                                case JobStates.Waiting:
                                case JobStates.Preparing:
                                    break;

                                default:
                                    _viewModel.JobsFinished++;
                                    if (model.State == JobStates.Succeeded)
                                    {
                                        _viewModel.JobsDone++;
                                    }
                                    break;
                            }
                            break;

                        case nameof(model.OutputFiles):
                            // Adds only the files beyond those already shown. For example, if the
                            // model has 5 outputs and the UI has 3, Skip(3) adds the last 2. This
                            // relies on the model's list only growing at the end.
                            job.OutputFiles.AddRange(model.OutputFiles.Skip(job.OutputFiles.Count).Select(e => new UIJobFileViewModel(e.FileInfo, e.Tag)));
                            break;

                        case nameof(model.Progress):
                            job.Progress = model.Progress;
                            break;

                        case nameof(model.Exception):
                            job.Exception = model.Exception;
                            break;
                    }
                });
            }
        }

        public override DialogOption AskShouldReplaceIfFileExists(IO.FileInfo fileInfo)
        {
            // Yes and No map directly; any other result, including a dismissed dialog, becomes
            // Cancel.
            var result = AlertHelpers.ShowYesNoCancel(fileInfo.FullName + " is about to be replaced. Continue?", MessageBoxIconBrushDefaultKeys.Warning);
            if (result == MessageBoxButton.Yes)
            {
                return DialogOption.Yes;
            }
            if (result == MessageBoxButton.No)
            {
                return DialogOption.No;
            }
            return DialogOption.Cancel;
        }

        public override bool AskForCloudConsent()
        {
            // Tells the consent prompt whether more than one input file is selected.
            return ApplicationUtils.AskForCloudConsent(_viewModel.InputFiles.Count() > 1, false);
        }

        public override void ReportException(Exception ex, Guid sessionId)
        {
            // Every exception is submitted to Exceptionless; only the dialog below is limited to
            // the first failure.
            ex.ToExceptionless().Submit();
            lock (_reportSkillRequestFailedLock)
            {
                if (!_hasShowException)
                {
                    _hasShowException = true;
                    // The replacement affects only the dialog text, since the original exception
                    // has already been submitted.
                    if (ex is IO.FileNotFoundException)
                    {
                        // This is a skill fault anyways.
                        ex = new Exception("Unknown error.");
                    }
                    AlertHelpers.ShowOpenConciergeOnSkillException(ex, null, sessionId, _viewModel.LastCommandText);
                }
            }
        }

        /// <summary>
        /// Each recognised failure type gets its own user message, shown every time and not limited
        /// by _hasShowException. Only the final fallback branch reports to Exceptionless and may
        /// show the concierge dialog. The result is null on every path.
        /// </summary>
        public override async Task<string> ReportSkillRequestFailed(Exception ex, SkillRequest request, IProgress<int> progress)
        {
            if (ex is InsufficientConversionMinutesException)
            {
                if (AlertHelpers.ShowYesNo("Your activation has insufficient remaining conversion credits." + Environment.NewLine + Environment.NewLine + "Purchase additional credits?"))
                {
                    ApplicationUtils.OpenPurchase(SettingsHelper.Activation?.Email);
                }
            }
            else if (ex is InvalidActivationException)
            {
                AlertHelpers.ShowError("Your activation is invalid.");
            }
            else if (ex is MaxHourlyCloudRequestsExceededException)
            {
                AlertHelpers.ShowError("You have reached your maximal hourly cloud requests for this activation.");
            }
            else if (ex is MaxDailyCloudRequestsExceededException)
            {
                AlertHelpers.ShowError("You have reached your maximal daily cloud requests for this activation.");
            }
            else if (ex is MaxMonthlyCloudRequestsExceededException)
            {
                AlertHelpers.ShowError("You have reached your maximal monthly cloud requests for this activation.");
            }
            else if (ex is CorruptedFileException corruptedFileException)
            {
                // The exception's own ErrorText wins; otherwise the message names the file's full
                // path, or just "file" when none is attached.
                AlertHelpers.ShowWarning(corruptedFileException.ErrorText ?? "Couldn't read " + (corruptedFileException.File?.FullName ?? "file") + ". The file might be damaged or in the wrong format.");
            }
            else if (ex is DiscFullException discFullException)
            {
                AlertHelpers.ShowWarning(discFullException.ErrorText ?? "Unable to run skill because there's not enough disk space.");
            }
            else if (ex is Integration.Exceptions.OutOfMemoryException outOfMemoryException)
            {
                AlertHelpers.ShowWarning(outOfMemoryException.ErrorText ?? "Unable to run skill because there's not enough available memory.");
            }
            else if (ex is NoPermissionException noPermissionException)
            {
                AlertHelpers.ShowWarning(noPermissionException.ErrorText ?? "Couldn't read " + (noPermissionException.File?.FullName ?? "file") + " as permission was denied.");
            }
            else if (ex is IO.FileNotFoundException fileNotFoundException)
            {
                AlertHelpers.ShowWarning("Can't find the path " + fileNotFoundException.FileName + "." + Environment.NewLine + Environment.NewLine + "File might have been moved or renamed.");
            }
            else
            {
                // The first input, if any, supplies the file type and the path that are reported.
                var fileInput = request.Input.FirstOrDefault();
                var eventBuilder = ex.ToExceptionless()
                    .AddObject(request.Model, "Model")
                    .AddObject(request.SkillId, "Skill")
                    .AddObject(fileInput?.FileTypeId, "FromFileType")
                    .AddObject(_viewModel.LastCommandText, "Command");

                // The finally block submits the event even if reading the content path or showing
                // the dialog throws.
                try
                {
                    if (fileInput != null)
                    {
                        // A detector failure is only logged as a warning, so it cannot stop the
                        // main report.
                        try
                        {
                            var matchingFileTypeIds = await GetMatchingFileTypeIds(fileInput);
                            eventBuilder.SetProperty("MatchingFileTypeIds", matchingFileTypeIds);
                        }
                        catch (Exception detectorException)
                        {
                            ExceptionlessClient.Default.CreateLog("Failed to run FileTypeDetector. '" + detectorException.Message + "'.", Exceptionless.Logging.LogLevel.Warn);
                        }

                        // When the request has no input, this branch is skipped: the event is
                        // still submitted, but no dialog appears.
                        var firstFile = await fileInput.GetContentPathAsync();
                        // Uses the same lock and flag as ReportException, so only one concierge
                        // dialog appears across both methods.
                        lock (_reportSkillRequestFailedLock)
                        {
                            if (!_hasShowException)
                            {
                                _hasShowException = true;
                                AlertHelpers.ShowOpenConciergeOnSkillException(ex, firstFile, request.SessionId, _viewModel.LastCommandText);
                            }
                        }
                    }
                }
                finally
                {
                    eventBuilder.Submit();
                }
            }
            return null;
        }

        private static async Task<List<string>> GetMatchingFileTypeIds(FileInput fileInput)
        {
            var fileInfo = new IO.FileInfo(await fileInput.GetContentPathAsync());
            var matches = await FileTypeDetector.MatchFileTypes(fileInfo, FileTypes.List.Value.Values.ToList());
            // Keeps only full definition matches; for example, types matching at 100 and 80
            // percent yield just the first type's Id.
            return matches.Where(res => res.Match.DefinitionMatchPercentage == 100).Select(res => res.FileType.Id).ToList();
        }
    }
}
