using CroplandWpf.BaseClasses;
using CroplandWpf.Components;
using CroplandWpf.Components.InfoButton;
using CroplandWpf.MVVM;
using Exceptionless;
using Valbera.Analytics;
using Valbera.Core;
using Valbera.Core.AutoUpdate;
using Valbera.Core.Meta;
using Valbera.Core.PathTemplates;
using Valbera.Core.Plugins;
using Valbera.Core.Plugins.Manifests;
using Valbera.Core.Plugins.Manifests.Commands;
using Valbera.Core.Plugins.Manifests.Extensions;
using Valbera.Core.Plugins.Manifests.Parameters;
using Valbera.Core.Plugins.Manifests.Previews;
using Valbera.Core.Ratings;
using Valbera.Core.Recommendations;
using Valbera.Core.Search;
using Valbera.Core.Telemetry;
using Valbera.Integration;
using Valbera.Integration.Exceptions;
using Valbera.Integration.Meta;
using Valbera.Integration.Meta.FileTypeDetector;
using Valbera.Integration.Utils;
using Valbera.Plugins.Manifests.Parameters;
using Valbera.Plugins.Manifests.Parameters.Check;
using Valbera.Plugins.Manifests.Parameters.Number;
using Valbera.Plugins.Manifests.Parameters.Slider;
using Valbera.Plugins.Manifests.Previews;
using Valbera.Plugins.Manifests.Triggers;
using Valbera.UI;
using Valbera.UI.Controllers.Helpers;
using Valbera.UI.Controls;
using Valbera.UI.Parameters;
using Valbera.UI.ViewModels;
using Valbera.UI.ViewModels.Alerts;
using Valbera.UI.Views;
using Valbera.Utils;
using Microsoft.Win32;
using Polly;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using CommonHelpers = CroplandWpf.Helpers;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;
using DragEventArgs = System.Windows.DragEventArgs;
using MessageBoxButton = CroplandWpf.Components.MessageBoxButton;
using MessageBoxButtons = CroplandWpf.Components.MessageBoxButtons;
using MessageBoxService = CroplandWpf.Components.MessageBoxService;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using static Valbera.ApplicationUpdater;

namespace Valbera.UI.Controllers
{
    /// <summary>
    /// Implements IWindowController; GetWindow returns View. One instance owns one main window, its
    /// view model and all state about the current files, skill selection, preview and search.
    /// </summary>
    public class UIMainWindowController : IWindowController
    {
        /// <summary>
        /// One controller per parameter of the selected skill manifest, in manifest order, built by
        /// SetSelectedSkillAsync and set to null by ClearSelectedSkill. GetParameterModel lets each
        /// controller write its values into the model in this order.
        /// </summary>
        private IEnumerable<IParameterController> _parameterControllers = null;
        /// <summary>
        /// Created by SetSelectedSkillAsync only when the selected skill has a preview.
        /// ClearSelectedSkill leaves it in place; it is replaced when the next skill with a preview
        /// is selected.
        /// </summary>
        private IPreviewController _previewController = null;
        /// <summary>
        /// Token source of the preview update in flight. Each UpdatePreviewAsync call cancels it
        /// and installs its own, so older renders stop when parameters change again; the owning
        /// call sets it back to null when it finishes.
        /// </summary>
        private CancellationTokenSource _previewCts = null;
        /// <summary>TRUE if <see cref="IPreviewController.Initialize"/> was called successfully.</summary>
        private bool _previewPrepared = false;
        /// <summary>
        /// Supplies blueprints for a command and file types, the category list for OnShowMatches
        /// and the search engine for ThreadSearchRefresh.
        /// </summary>
        private readonly AbstractPluginManager _pluginManager;
        /// <summary>
        /// Applies the stored window size and position in the constructor and stores them again
        /// when the window closes.
        /// </summary>
        private readonly WindowTracker _windowTracker;
        /// <summary>
        /// Readonly but assigned in the constructor only after ViewModel exists, because it is
        /// constructed with the view model it updates.
        /// </summary>
        private readonly InternetConnectionTracker _internetConnectionTracker;
        /// <summary>
        /// Records search telemetry: search logs, the trigger that selected a skill, and searches
        /// left without a selection when the window closes.
        /// </summary>
        private readonly TelemetrySearchRecorder _telemetrySearchRecorder;
        private readonly ISkillRatingsService _ratingsService;
        /// <summary>
        /// Sorted, ';'-joined file type ids of the latest drag that entered the window. OnDropEnter
        /// compares it after its await to drop recommendations that belong to an earlier drag.
        /// </summary>
        private string _currentDropFileTypeIds;
        private readonly ICommandRecommendationsService _recommendationsService;
        /// <summary>
        /// Cache key for ViewModel.Recommendations: the joined file type ids they were last
        /// requested for. Null means nothing is cached, so the next SetRecommendationsAsync call
        /// always asks the service.
        /// </summary>
        private string _recommendationsFileTypesIds;
        /// <summary>
        /// Held while OnDropEnter and SetRecommendationsAsync fill their recommendation
        /// collections.
        /// </summary>
        private readonly object _recommendationsLock = new object();
        /// <summary>
        /// Text of the latest debounced search; ThreadSearchRefresh reads it, and OnSearchRefresh
        /// compares new text against it to decide whether the visible results are cleared at once.
        /// </summary>
        private string _searchString = string.Empty;
        /// <summary>
        /// Results of the latest search. OnSearchRefresh resets it to an empty list, and
        /// OnSearchComplete takes its first entry when the search box is completed by key rather
        /// than by choosing an item.
        /// </summary>
        private IEnumerable<SearchResult> _searchResults;
        /// <summary>
        /// Blueprint for the current command and file types. Its Alternatives supply the selected
        /// skill (the first one unless an id is given) and CanHandleFileType decides which input
        /// files can stay.
        /// </summary>
        private Blueprint _blueprint;
        /// <summary>
        /// Delays search requests so a burst of keystrokes produces one search.
        /// </summary>
        private readonly DebounceDispatcher _debounceTimer = new DebounceDispatcher();
        private AbstractSkillManifest _selectedSkillManifest;
        private CommandMatch _selectedCommandMatch;
        /// <summary>
        /// True while ThreadSearchRefresh runs. It is volatile because the debounce callback reads
        /// it to decide whether the previous search's token source must be cancelled.
        /// </summary>
        private volatile bool _isThreadRunning;
        /// <summary>
        /// Token source of the latest search started by OnSearchRefresh; each new debounced search
        /// cancels the previous one before replacing it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// The window, created in the constructor with ViewModel as its DataContext.
        /// </summary>
        public UIMainWindow View { get; }
        /// <summary>
        /// Holds everything the window binds to; all handlers in this class read and write it.
        /// </summary>
        public UIMainWindowViewModel ViewModel { get; }

        /// <summary>
        /// Runtime parameters, e.g. passed as command-line parameters.
        /// </summary>
        public RuntimeParameters RuntimeParameters { get; set; }

        /// <summary>
        /// The order of steps matters: the view model and its commands come first, then the view
        /// bound to it, then the close-request command, then the connection tracker that needs the
        /// view model, and last the stored window size and position.
        /// </summary>
        public UIMainWindowController(AbstractPluginManager pluginManager, ICommandRecommendationsService recommendationsService, ISkillRatingsService ratingsService)
        {
            _ratingsService = ratingsService;
            _recommendationsService = recommendationsService;
            _pluginManager = pluginManager;
            _windowTracker = new WindowTracker();
            // ClientKey is nullable; reading Value throws when it has no value, so a client key
            // must exist before the window can be built.
            _telemetrySearchRecorder = new TelemetrySearchRecorder(CoreUtils.GetClientName(), CoreUtils.ClientKey!.Value);
            // Commands are created once here. OnRefreshHasInternetConnection reads
            // _internetConnectionTracker only when executed, so it works although the field is
            // assigned later in the constructor. DidJustUpdate may update and save the stored
            // version settings.
            ViewModel = new UIMainWindowViewModel
            {
                OnSelectFilesFromComputer = new DelegateCommand((args) => OnSelectFilesFromComputer(args,null)),
                OnSelectFilesAll = new DelegateCommand(OnSelectFilesAll),
                OnSelectFilesOther = new DelegateCommand(OnSelectFilesOther),
                OnDropFiles = new AsyncDelegateCommand(OnDropFiles),
                OnDropEnter = new AsyncDelegateCommand(OnDropEnter),
                OnDropLeave = new DelegateCommand(OnDropLeave),
                OnDropItemRemovableItemControl = new DelegateCommand(OnDropItemRemovableItemControl),
                OnPasteFiles = new AsyncDelegateCommand(OnPasteFiles),
                OnRemoveFile = new DelegateCommand(OnRemoveFile),
                OnRemoveAllFiles = new DelegateCommand(OnRemoveAllFiles),
                OnSearchRefresh = new DelegateCommand(OnSearchRefresh),
                OnSearchComplete = new DelegateCommand(OnSearchComplete),
                OnBackFromParameters = new DelegateCommand(OnBackFromParameters),
                OnBackFromInProgress = new DelegateCommand(OnBackFromInProgress),
                OnRun = new DelegateCommand(OnRun),
                OnExit = new DelegateCommand(OnExit),
                OnReset = new DelegateCommand(OnReset),
                OnAbort = new DelegateCommand(OnAbort),
                OnSelectOutputDirectory = new DelegateCommand(OnSelectOutputDirectory),
                OnTellAFriend = new DelegateCommand(OnTellAFriend),
                OnSuggestMissingSkill = new DelegateCommand(OnSuggestMissingSkill),
                OnBackFromMatches = new DelegateCommand(_ => ViewModel.SearchMode = UIMainWindowViewModel.SearchModes.Default),
                OnShowMatches = new AsyncDelegateCommand(OnShowMatches),
                OnSelectByCommandMatches = new AsyncDelegateCommand(OnSelectByCommandMatches),
                OnSelectByCommandRecommendation = new AsyncDelegateCommand(OnSelectByCommandRecommendation),
                OnSelectByCommandInterest = new AsyncDelegateCommand(OnSelectByCommandInterest),
                OnSelectByCommandRelated = new AsyncDelegateCommand(OnSelectByCommandRelated),
                OnSelectById = new AsyncDelegateCommand(OnSelectById),
                OnWindowSizeOrPositionChanged = new DelegateCommand(_windowTracker.OnWindowSizeOrPositionChanged),
                OnPreviewPanelSizeChanged = new DelegateCommand(OnPreviewPanelSizeChanged),
                OnRefreshHasInternetConnection = new AsyncDelegateCommand(async _ => await _internetConnectionTracker.Refresh()),
                OnRatedSession = new AsyncDelegateCommand(OnRatedSession),
                OnShowAllFilesWindow = new DelegateCommand(OnShowAllFilesWindow),
                OnAutomate = new DelegateCommand(OnAutomate),
                ApplicationName = Core.Properties.Resources.ApplicationName,
                IsDebugMode = CoreUtils.IsDebugMode(),
                DidJustUpdate = IfDidJustUpdate(),
                SearchMode = UIMainWindowViewModel.SearchModes.Default,
                HasInternetConnection = true
            };
            // Runs on every change to InputFiles (add, remove, move or clear). Each step is
            // awaited in turn, so the skill selection and parameters settle before the credit
            // cost, recommendations and ShowIf expressions are evaluated.
            ViewModel.InputFiles.CollectionChanged += new NotifyCollectionChangedEventHandler(async (sender, args) =>
            {
                await OnInputFilesOnCollectionChangedAsync();
                // Runs a command given at startup without files once the first file arrives.
                await IfRecipeStartedWithoutFilesRunQueuedCommandIfFileAddedAndApplicable();
                await UpdateCreditCostAsync();
                // Returns early when the set of file type ids is the same as the cached one.
                await SetRecommendationsAsync();
                // Evaluated last so ShowIf expressions see the new files and any skill just
                // selected above.
                UpdateShowIf();
            });
            // Reports only the change to a lost connection; a restored connection raises no event.
            ViewModel.PropertyChanged += new PropertyChangedEventHandler((sender, args) =>
            {
                // Other property names and the change back to a connected state are ignored.
                if (args.PropertyName == nameof(UIMainWindowViewModel.HasInternetConnection) && !ViewModel.HasInternetConnection)
                {
                    InsightsHelper.TrackEvent("no-internet-connection", TelemetryCategory.Error);
                }
            });

            // Hidden by default; OnInputFilesOnCollectionChangedAsync shows it when there is more
            // than one input file.
            ViewModel.ShowFileListComboBoxInPreview = false;
            // The DataContext is set at creation so all bindings in the window resolve against
            // ViewModel.
            View = new UIMainWindow { DataContext = ViewModel };

            // Closing the window goes through WindowCloseRequest_Execute, which may ask questions
            // or keep the window open.
            CommonHelpers.WindowHelper.SetCloseRequestCommand(View, new DelegateCommand(WindowCloseRequest_Execute));
            _internetConnectionTracker = new InternetConnectionTracker(ViewModel);
            // Connection checks start once the window has its native handle, which WPF signals
            // with SourceInitialized.
            View.SourceInitialized += new EventHandler(async (sender, args) =>
            {
                await _internetConnectionTracker.Start();
            });
            // Applies the stored size and position; InitAsync may override the size later from
            // runtime parameters.
            _windowTracker.SetWindowSizeAndPosition(View);
        }

        /// <summary>
        /// Clicked the "thumbs up" rate session button
        /// </summary>
        private async Task OnRatedSession(object obj)
        {
            // A rating needs at least one job; the first job's SessionId is used as the session id
            // for the rating.
            if (ViewModel.Jobs != null && ViewModel.Jobs.Any())
            {
                var sessionId = ViewModel.Jobs.First().SessionId;
                var rating = ViewModel.SessionRating;
                try
                {
                    // Telemetry is sent before the rating is posted, so a failed post still leaves
                    // the rating event recorded.
                    InsightsHelper.TrackEvent("rated-session", TelemetryCategory.Usage, new Dictionary<string, string>() { ["SessionId"] = sessionId.ToString() }, new Dictionary<string, double>() { ["Rating"] = rating });
                    await _ratingsService.PostSkillRating(new SkillRating()
                    {
                        Rating = rating,
                        SessionId = sessionId
                    });
                    // Ratings of 1 or 2 also open the feedback page for that session; 3 and above
                    // are only posted.
                    if (rating < 3)
                    {
                        ApplicationUtils.OpenFeedbackForSession(sessionId);
                    }
                }
                catch (Exception ex)
                {
                    // Failures from telemetry, posting or opening feedback are reported and not
                    // shown to the user.
                    ex.ToExceptionless().Submit();
                }
            }
        }

        /// <summary>
        /// Opens a modal list of all input files; the window's controller gets this ViewModel, so
        /// changes it makes to the files go through the same InputFiles collection.
        /// </summary>
        private void OnShowAllFilesWindow(object obj)
        {
            var controller = new UIAllFilesWindowController(ViewModel);
            var window = controller.GetWindow();
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.ShowDialog();
        }

        /// <summary>
        /// Handles a command that was passed at startup with no files. Once files exist, it builds
        /// the blueprint for that command and the current file types and selects the first
        /// alternative. The command is cleared only after success, so a failure leaves it set and
        /// the next change to InputFiles tries again.
        /// </summary>
        private async Task IfRecipeStartedWithoutFilesRunQueuedCommandIfFileAddedAndApplicable()
        {
            // All four conditions are needed: runtime parameters exist, they hold a command, they
            // held no files, and the user has now added at least one.
            if (RuntimeParameters != null
                && !string.IsNullOrEmpty(RuntimeParameters.Command)
                && !RuntimeParameters.Files.Any()
                && ViewModel.InputFiles.Any())
            {
                var fileTypeIds = ViewModel.InputFiles.FileTypeIds();
                try
                {
                    // The view is set to Loading for the request, and the finally block sets
                    // Populated whatever the state was before.
                    ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Loading;
                    _blueprint = await _pluginManager.GetBlueprintAsync(Recipe.FromCommand(RuntimeParameters.Command), fileTypeIds, "en", RuntimeParameters.ForceCloud, true);
                    if (_blueprint != null && _blueprint.Alternatives.Any())
                    {
                        await SetSelectedSkillAsync().ConfigureAwait(false);
                        // Cleared after SetSelectedSkillAsync, which copies
                        // RuntimeParameters.Command into CommandText, and it stops later file
                        // changes from running the command again.
                        RuntimeParameters.Command = "";
                    }
                    else throw new Exception("Empty blueprint.");
                }
                catch (Exception ex)
                {
                    ClearSelectedSkill();
                    AlertHelpers.ShowError($"Failed to generate blueprint for {RuntimeParameters.Command}. Please try again later.");
                    ex.ToExceptionless().AddObject(RuntimeParameters.Command, "command").AddObject(fileTypeIds, "fileTypeIds").MarkAsCritical().Submit();
                }
                finally
                {
                    ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Populated;
                }
            }
        }

        /// <summary>
        /// Fills CreditCost for the selected skill. An empty string is set while it computes, and
        /// null means no cost is shown. For example, Min 2 and Max 5 as an estimate give "~2-5".
        /// Min and Max both 3 with three jobs give null, and with one job give "3". A zero Min or
        /// Max gives null. With no files or no blueprint the value stays empty.
        /// </summary>
        private async Task UpdateCreditCostAsync()
        {
            ViewModel.CreditCost = "";
            // Users without an activation or with an unlimited product see no cost.
            if (!SettingsHelper.IsActivated())
            {
                ViewModel.CreditCost = null;
                return;
            }
            if (SettingsHelper.Activation.CurrentProduct.Unlimited)
            {
                ViewModel.CreditCost = null;
                return;
            }
            if (ViewModel.InputFiles.Any() && _blueprint != null)
            {
                try
                {
                    // Hidden parameters are left out, as Run does, so the estimate is computed
                    // from the same parameter values that a run uses.
                    var parameter = GetParameterModel(excludeHidden: true);
                    var solution = new Solution(ViewModel.InputFiles.ToFileInput().ToArray(), _blueprint, _selectedSkillManifest.FullId, parameter);
                    var solutionCost = await solution.CalculateSolutionCostAsync(SettingsHelper.Activation.ActivationId);
                    if (solutionCost.MinCredits != 0 && solutionCost.MaxCredits != 0)
                    {
                        // When the cost is exact and equals the job count (one credit per job)
                        // nothing is shown.
                        if (solutionCost.MinCredits == solutionCost.MaxCredits && solutionCost.MinCredits == solution.Jobs.Count())
                        {
                            ViewModel.CreditCost = null;
                            return;
                        }
                        var stringBuilder = new StringBuilder();
                        if (solutionCost.IsEstimate)
                        {
                            stringBuilder.Append("~");
                        }
                        stringBuilder.Append(solutionCost.MinCredits);

                        if (solutionCost.MinCredits != solutionCost.MaxCredits)
                        {
                            stringBuilder.Append("-");
                            stringBuilder.Append(solutionCost.MaxCredits);
                        }
                        ViewModel.CreditCost = stringBuilder.ToString();
                    }
                    else
                    {
                        ViewModel.CreditCost = null;
                    }
                }
                catch
                {
                    // Not critical, just don't display anything.
                }
            }
        }

        private void OnTellAFriend(object obj)
        {
            ApplicationUtils.TellAFriend();
        }
        
        /// <summary>
        /// Looks up the alternative whose FullId equals the given string. A null argument throws
        /// ArgumentNullException, and Single throws when no alternative, or more than one, matches.
        /// SetSelectedSkillAsync then looks up the alternative again by the id passed to it.
        /// </summary>
        private async Task OnSelectById(object parameter)
        {
            string fullId = parameter as string;
            CommandMatch commandMatch = fullId switch
            {
                _ when fullId != null => _blueprint.Alternatives.Single(e => e.FullId == fullId).CommandMatch,
                _ => throw new ArgumentNullException(nameof(parameter))
            };
            await SetSelectedSkillAsync(commandMatch.SkillId).ConfigureAwait(false);
        }

        /// <summary>
        /// Each of the four OnSelectByCommand handlers ignores non-string arguments and differs
        /// from the others only in the trigger name recorded for telemetry.
        /// </summary>
        private async Task OnSelectByCommandMatches(object parameter)
        {
            if (parameter is string command)
            {
                await SelectByCommandAsync(command, TelemetrySearchRequest.TRIGGER_SELECTED_MATCHES);
            }
        }
        private async Task OnSelectByCommandRecommendation(object parameter)
        {
            if (parameter is string command)
            {
                await SelectByCommandAsync(command, TelemetrySearchRequest.TRIGGER_SELECTED_RECOMMENDATION);
            }
        }

        private async Task OnSelectByCommandInterest(object parameter)
        {
            if (parameter is string command)
            {
                await SelectByCommandAsync(command, TelemetrySearchRequest.TRIGGER_SELECTED_INTEREST);
            }
        }

        private async Task OnSelectByCommandRelated(object parameter)
        {
            if (parameter is string command)
            {
                await SelectByCommandAsync(command, TelemetrySearchRequest.TRIGGER_SELECTED_RELATED);
            }
        }
        /// <summary>
        /// Selects a skill from a command text: it builds a blueprint for the command and the
        /// current file types, then selects its first alternative. Unlike the other selection
        /// paths, it restores the view state that was active before, not Populated.
        /// </summary>
        private async Task SelectByCommandAsync(string command, string triggerType)
        {
            // The convert-from list is refreshed from the current files before the request.
            ViewModel.ConvertFrom = GetConvertFromFileExtensions();
            var viewStateStored = ViewModel.ViewState;
            var fileTypeIds = ViewModel.InputFiles.FileTypeIds();
            try
            {
                ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Loading;

                // Reads RuntimeParameters.ForceCloud, so InitAsync must have set RuntimeParameters
                // before any command is selected.
                _blueprint = await _pluginManager.GetBlueprintAsync(Recipe.FromCommand(command), fileTypeIds, "en", RuntimeParameters.ForceCloud, true);

                if (_blueprint != null && _blueprint.Alternatives.Any()) 
                {
                    // Telemetry runs on the thread pool and is not awaited, so a slow or failing
                    // recorder does not delay or break the selection.
                    _ = Task.Run(() => _telemetrySearchRecorder.Trigger(triggerType, command, ViewModel.InputFiles.FileTypeIdsJoined()));
                    await SetSelectedSkillAsync().ConfigureAwait(false);
                    return;
                }
                else throw new Exception("Empty blueprint.");
            }
            catch (Exception ex)
            {
                // Any failure, including an empty blueprint or an error inside
                // SetSelectedSkillAsync, leaves no skill selected.
                ClearSelectedSkill();
                // Debug builds show the full exception; other builds show a short message naming
                // the command.
                if (CoreUtils.IsDebugMode())
                {
                    AlertHelpers.ShowException(ex);
                }
                else
                {
                    AlertHelpers.ShowError($"Failed to generate blueprint for command {command}. Please try again later.");
                }
                ex.ToExceptionless().AddObject(command, "command").AddObject(fileTypeIds, "fileTypeIds").MarkAsCritical().Submit();
            }
            finally
            {
                ViewModel.ViewState = viewStateStored;
            }
        }

        /// <summary>
        /// 1. Adds input files if there's any from runtime parameters.<br/>
        /// 2. Selects skill if there's a command from runtime parameters that matches the input file.<br/>
        /// 3. Overrides parameters if there's any from the runtime parameters.<br/>
        /// </summary>
        public async Task InitAsync(RuntimeParameters runtimeParameters)
        {
            // The view starts in Default and the finally block sets Populated even when setup
            // throws, so the window never stays in Loading.
            ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Default;
            try
            {
                // Built once per call from the activation state at that moment; "Tell a Friend"
                // appears only for a non-anonymous activation.
                BuildWindowMenu();

                int initializedWithFiles = 0;
                RuntimeParameters = runtimeParameters;
                // An explicit size is applied only when both width and height are given.
                if (RuntimeParameters.UiWidth != null && RuntimeParameters.UiHeight != null)
                {
                    View.Width = (double)RuntimeParameters.UiWidth;
                    View.Height = (double)RuntimeParameters.UiHeight;
                }

                // The scale multiplies the current size: 600×400 at scale 1.5 becomes 900×600.
                // Values of 1 or below leave UiScale and the size unchanged.
                if (RuntimeParameters.UiScale > 1)
                {
                    ViewModel.UiScale = RuntimeParameters.UiScale;
                    View.Width *= ViewModel.UiScale;
                    View.Height *= ViewModel.UiScale;
                }

                if (RuntimeParameters.Files != null && RuntimeParameters.Files.Any())
                {
                    // Files are added before the command is resolved so the blueprint request sees
                    // their file type ids. IfRecipeStartedWithoutFiles… does not fire for these
                    // files because RuntimeParameters.Files is not empty.
                    List<ViewModels.AddInputFile> inputFilesToAdd = await ProcessInputPathsBeforeAdd(RuntimeParameters.Files.ToArray(), false);
                    ViewModel.TryAddInputFiles(inputFilesToAdd);
                    // Counts the paths given, not the files added: a directory counts as one path,
                    // and paths that are skipped still count.
                    initializedWithFiles += RuntimeParameters.Files.Count();
                    var fileTypeIds = ViewModel.InputFiles.FileTypeIds();
                    // A command without startup files is not run here;
                    // IfRecipeStartedWithoutFilesRunQueuedCommandIfFileAddedAndApplicable runs it
                    // when the first file is added.
                    if (!string.IsNullOrEmpty(RuntimeParameters.Command))
                    {
                        try
                        {
                            ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Loading;
                            _blueprint = await _pluginManager.GetBlueprintAsync(Recipe.FromCommand(RuntimeParameters.Command), fileTypeIds, "en", RuntimeParameters.ForceCloud, true);
                            if (_blueprint != null && _blueprint.Alternatives.Any())
                            {
                                await SetSelectedSkillAsync().ConfigureAwait(false);
                            }
                            else throw new Exception("Empty blueprint.");
                        }
                        catch (Exception ex)
                        {
                            ClearSelectedSkill();
                            AlertHelpers.ShowError($"Failed to generate blueprint for {RuntimeParameters.Command}. Please try again later.");
                            ex.ToExceptionless().AddObject(RuntimeParameters.Command, "command").AddObject(fileTypeIds, "fileTypeIds").MarkAsCritical().Submit();
                        }
                    }
                }

                // Sent to both telemetry services, also when no files were given (count 0).
                InsightsHelper.TrackEvent("initialized-with-files", TelemetryCategory.Usage, null, new Dictionary<string, double> { ["Files"] = initializedWithFiles });
                InsightsHelper.TrackPageView("/");
                Tracker.TrackEvent("initialized-with-files", "usage", null, initializedWithFiles);
                Tracker.TrackScreenView("/");
            }
            finally
            {
                ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Populated;
            }

            // Runs after the finally block, so the view is Populated; when the startup update
            // actions return true the application shuts down.
            if (await ApplicationUpdater.StartUpActionsAsync(ViewModel))
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Update blueprint and parameters with blueprint alternative match.
        /// Should trigger other methods that trigger updates: _UpdateCardinality, _UpdateParameters etc.
        /// </summary>
        private async Task SetSelectedSkillAsync(string fullId = null)
        {
            // Needs _blueprint with at least one alternative. With an id, exactly one alternative
            // must match; without one, the first alternative is used.
            if (fullId != null)
            {
                ViewModel.SelectedSkillFullId = fullId;
                _selectedCommandMatch = _blueprint.Alternatives.Where(e => e.FullId == fullId).Select(e => e.CommandMatch).Single();
            }
            else
            {
                var alternative = _blueprint.Alternatives.First();
                (ViewModel.SelectedSkillFullId, _selectedCommandMatch) = (alternative.FullId, alternative.CommandMatch);
            }

            // The category text is parsed into CategoryType; an unknown or null category falls
            // back to CloudSkill.
            ViewModel.CategoryType = Enum.TryParse<CategoryType>(_selectedCommandMatch.Category, out var categoryType) ? categoryType : CategoryType.CloudSkill;

            // ConvertTo holds the target shown to the user: a conversion with an "Extension"
            // option of "png" gives ".png", a conversion without it gives "*", and any other
            // category gives a single empty entry.
            if (ViewModel.CategoryType == CategoryType.Conversion)
            {
                if (_selectedCommandMatch.Options != null && _selectedCommandMatch.Options.TryGetValue("Extension", out object value))
                {
                    ViewModel.ConvertTo = new ObservableCollection<string>() { "." + (string)value };
                }
                else
                {
                    ViewModel.ConvertTo = new ObservableCollection<string>() { "*" };
                }
            }
            else
            {
                ViewModel.ConvertTo = new ObservableCollection<string>() { "" };
            }

            // LastCommandText keeps the matched command for ShowExitPitch while the typed command
            // text is cleared.
            ViewModel.LastCommandText = _selectedCommandMatch.Match;
            ViewModel.CommandText = string.Empty;
            _selectedSkillManifest = _blueprint.GetSkill(ViewModel.SelectedSkillFullId);
            // Forwards the manifest's skill events to telemetry through
            // SelectedSkillManifestSkillEvent.
            _selectedSkillManifest.SkillEvent += SelectedSkillManifestSkillEvent;
            ViewModel.SkillTitle = _selectedSkillManifest.Title;
            ViewModel.SkillVerb = MetaHelper.Verb(_selectedCommandMatch.Match);
            // Reset so parameter changes during setup do not update a preview that is not yet
            // initialized; it is set to true only after the preview controller exists.
            _previewPrepared = false;
            // Without a manifest title, the title comes from the match if it is a presentation
            // match, otherwise from the manifest's presentation match for the options, and finally
            // from the raw match.
            if (ViewModel.SkillTitle == null)
            {
                ViewModel.SkillTitle = MetaHelper.LongTitle((_selectedCommandMatch.IsPresentation
                    ? _selectedCommandMatch.Match
                    : _selectedSkillManifest.GetPresentationMatch(_selectedCommandMatch.Options)?.Match ?? _selectedCommandMatch.Match));

            }
            ViewModel.SkillDescription = _selectedSkillManifest.Description;
            // The description and help text are joined by a blank line and trimmed, so an empty
            // help text leaves just "desc" and a null description leaves just the help text.
            ViewModel.SkillHelpText = (_selectedSkillManifest.Description + "\n\n" + _selectedSkillManifest.HelpText).Trim();
            ViewModel.SkillUrl = _selectedSkillManifest.Url;
            ViewModel.OutputShowAdvanced = _selectedSkillManifest.ShowAdvancedOutput;

            // Package download progress feeds the loading bar while the skill is fetched; the
            // finally block always unsubscribes it.
            NugetPackageDownloader.SubscribeDownloadProgressChanged(DownloadPluginProgressChanged);
            AbstractSkill skill;
            try
            {
                ViewModel.LoadingProgressLabel = "Downloading Skill";
                // The label stays "Downloading Skill" for both the download and PrepareResources,
                // whose progress reports feed the same value.
                skill = await _selectedSkillManifest.GetSkillAsync();

                // Prepare resources such as dlls, models, executable binaries etc.
                var progress = new Progress<int>();
                progress.ProgressChanged += new EventHandler<int>((sender, i) =>
                {
                    ViewModel.LoadingProgressValue = i;
                });
                await skill.PrepareResources(CancellationToken.None, progress);
            }
            catch (ArgumentException ex)
            {
                AlertHelpers.ShowException(ex);
                ClearSelectedSkill();
                return;
            }
            finally
            {
                NugetPackageDownloader.UnsubscribeDownloadProgressChanged(DownloadPluginProgressChanged);
                ViewModel.LoadingProgressValue = 0;
                ViewModel.LoadingProgressLabel = null;
            }

            ViewModel.IsCloudSkill = _selectedSkillManifest.GetIsCloudSkill();
            ViewModel.HasPreview = skill.HasPreview();
            // A command from the runtime parameters is shown as the command text; otherwise the
            // empty text set above stays.
            ViewModel.CommandText = RuntimeParameters.Command ?? ViewModel.CommandText;
            // Parameter values from the runtime parameters are loaded as XML config into the
            // manifest's parameters before controllers exist, so the controllers start from these
            // values.
            if (_selectedSkillManifest.Parameters.Any() && RuntimeParameters.Parameters != null)
            {
                var xParameters = new XElement("Parameters", RuntimeParameters.Parameters.Values);
                _selectedSkillManifest.Parameters.ForEach(e =>
                {
                    e.LoadConfig(xParameters);
                });
            }

            var parameterControllerFactory = new ParameterControllerFactory();

            // The factory picks a controller for each parameter; the list is materialised so later
            // event subscriptions and lookups use the same controller instances.
            _parameterControllers = _selectedSkillManifest.Parameters?.Select((p) => parameterControllerFactory.Create(p)).ToList();

            // Defaults apply only when no recipe was given; with a recipe, the values loaded above
            // stay. The reset model holds the command match options and the input files.
            if (string.IsNullOrEmpty(RuntimeParameters.Recipe))
            {
                var resetModel = _GetParameterDefaultValueModel();
                await skill.PrepareDefaults(resetModel);
                _parameterControllers.ForEach(e => e.Parameter.Reset(resetModel));
            }

            // Precedence for the path template: runtime parameter, then the skill's custom
            // template, then the manifest default; a PathTemplate parameter below overrides all
            // three.
            ViewModel.OutputPathTemplate = RuntimeParameters.OutputPathTemplate ?? skill.CustomPathTemplate() ?? _selectedSkillManifest.DefaultPathTemplate;
            ViewModel.OutputDirectory = RuntimeParameters.OutputDirectory ?? ViewModel.OutputDirectory;
            // Always taken from the runtime parameters, also when they hold no value.
            ViewModel.OutputFileNameConflictStrategy = RuntimeParameters.OutputFileNameConflictStrategy;


            // A parameter with id "PathTemplate" sets the output template from its default and
            // keeps it in step with later edits.
            var pathTemplateParameterController = _parameterControllers.FirstOrDefault(e => e.Parameter.Id == "PathTemplate");
            if (pathTemplateParameterController != null)
            {
                ViewModel.OutputPathTemplate = pathTemplateParameterController.Parameter.DefaultValue;
                pathTemplateParameterController.ValueChanged += (sender, args) =>
                {
                    ViewModel.OutputPathTemplate = args.Value as string;
                };
            }

            // Options carried by the matched command are written into parameters whose id is one
            // of the option keys; other parameters keep their values.
            if (_selectedCommandMatch.HasOptions)
            {
                _parameterControllers.Where(e => _selectedCommandMatch.Options.ContainsKey(e.Parameter.Id))
                    .ForEach(e => e.Parameter.ReadValues(new ParameterModel(_selectedCommandMatch.Options)));
            }

            // The view binds to the controllers' models, in the same order as
            // _parameterControllers.
            ViewModel.Parameters = new ObservableCollection<UIParameterViewModel>(_parameterControllers.Select(c => c.Model));
            // The full-sized layout applies only when the skill has exactly one parameter and that
            // parameter asks for it.
            ViewModel.HasFullSizedParam = _parameterControllers.Count() == 1 && _parameterControllers.First().Model.IsFullSized;
            // A new preview controller is created for each selection. It is initialized with the
            // selected file and the container size, and then renders a first preview from the
            // current parameters.
            if (skill.HasPreview())
            {
                var previewControllerFactory = new PreviewControllerFactory();
                _previewController = previewControllerFactory.Create(skill);
                ViewModel.GeneratePreviewFailed = false;
                try
                {
                    await _previewController.Initialize(GetSelectedFileInput(), View.PreviewContainerSize.Width, View.PreviewContainerSize.Height);
                    await UpdatePreviewAsync();
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception ex)
                {
                    ex.ToExceptionless().AddTags("preview").Submit();
                    ViewModel.GeneratePreviewFailed = true;
                }


                // The model is shown and _previewPrepared set even after a failed initialization;
                // GeneratePreviewFailed then governs what happens next.
                ViewModel.Preview = _previewController.Model;
                _previewPrepared = true;
            }
            // The handler is detached while SelectedFileItem is set, so this change does not
            // switch the preview file again; removing it first also keeps it from being attached
            // twice.
            View.PreviewFileListComboBox.SelectionChanged -= OnPreviewFileListSelectionChanged;
            ViewModel.SelectedFileItem = ViewModel.InputFiles.FirstOrDefault();
            View.PreviewFileListComboBox.SelectionChanged += OnPreviewFileListSelectionChanged;

            if (_selectedSkillManifest != null)
            {
                // Related skills get a label from their text or the capitalized command, a
                // lowercased command, and select through OnSelectByCommandRelated with their own
                // ShowIf expression.
                ViewModel.Related = new ObservableCollection<UISkillReferenceViewModel>(_selectedSkillManifest.Related.Select(e =>
                    new UISkillReferenceViewModel
                    {
                        Label = e.Text ?? e.Command.Capitalize(),
                        Command = e.Command.ToLower(),
                        OnSelectSkill = ViewModel.OnSelectByCommandRelated,
                        ShowIfExpression = e.ShowIfExpression
                    }));
            }
            // Computed after the parameters are set up, because the cost uses their visible
            // values.
            await UpdateCreditCostAsync().ConfigureAwait(false);
            ViewModel.DebugAlternativeSkills = _blueprint.Alternatives.Select(e => e.CommandMatch).ToArray();
            ViewModel.DebugBlueprintXml = _blueprint.XmlBody;
            // Evaluated once Parameters and Related are both in place.
            UpdateShowIf();
            // ValueChanged is subscribed last, so the values set during setup (reset, options,
            // path template) do not trigger ShowIf or preview updates.
            _parameterControllers.ForEach(e =>
            {
                e.ValueChanged += OnParameterValueChanged;
            });
        }

        private void SelectedSkillManifestSkillEvent(string eventName, string data)
        {
            InsightsHelper.TrackEvent(eventName, TelemetryCategory.Usage, new Dictionary<string, string>() { ["Data"] = data }, null);
        }

        /// <summary>
        /// Package download progress goes into the same loading value that PrepareResources reports
        /// into.
        /// </summary>
        private void DownloadPluginProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            ViewModel.LoadingProgressValue = e.ProgressPercentage;
        }

        /// <summary>
        /// Resets every piece of skill selection state together. Bound collections get new empty
        /// instances, not null, and CreditCost goes back to empty. The files, the view state and
        /// the preview controller are left as they are.
        /// </summary>
        private void ClearSelectedSkill()
        {
            _blueprint = null;
            _selectedSkillManifest = null;
            _selectedCommandMatch = null;
            _parameterControllers = null;
            ViewModel.SelectedSkillFullId = null;
            ViewModel.CommandText = string.Empty;
            ViewModel.Parameters = new ObservableCollection<UIParameterViewModel>();
            ViewModel.Related = new ObservableCollection<UISkillReferenceViewModel>();
            ViewModel.Preview = null;
            ViewModel.CreditCost = "";
            ViewModel.CategoryType = CategoryType.CloudSkill;
            ViewModel.ConvertFrom = new ObservableCollection<string>();
            ViewModel.ConvertTo = new ObservableCollection<string>();
        }

        /// <summary>
        /// Clear raises one collection change, whose handler clears the skill selection as well.
        /// </summary>
        private void ClearSelectedFiles()
        {
            ViewModel.InputFiles.Clear();
        }

        /// <summary>
        /// Runs on every parameter edit: visibility first, then a new preview once the preview is
        /// prepared.
        /// </summary>
        private async void OnParameterValueChanged(object sender, ValueChangedEventArgs args)
        {
            UpdateShowIf();
            if (ViewModel.HasPreview && _previewPrepared)
            {
                await UpdatePreviewAsync();
            }
        }

        /// <summary>
        /// Creates a parameter model from the options of the selected command match and the input files.
        /// </summary>
        private ParameterModel _GetParameterDefaultValueModel()
        {
            // Copies the options into a new dictionary so the InputFiles entry is not written into
            // the command match's own options; an option named "InputFiles" is overwritten by the
            // file list.
            var options = new Dictionary<string, object>();
            var model = new Dictionary<string, object>();
            (_selectedCommandMatch?.Options ?? options).ForEach(e => model[e.Key] = e.Value);
            model["InputFiles"] = ViewModel.InputFiles.ToFileInput().ToArray();
            return new ParameterModel(model);
        }

        /// <summary>
        /// Starts from the options-and-files model and lets each controller overwrite its own
        /// values. With excludeHidden, hidden parameters keep the option or file values, so
        /// invisible settings do not reach the run or the cost.
        /// </summary>
        private ParameterModel GetParameterModel(bool excludeHidden = false)
        {
            var model = _GetParameterDefaultValueModel();
            var parameterControllers = _parameterControllers;
            if (excludeHidden)
            {
                parameterControllers = parameterControllers.Where(e => e.Model.Visible);
            }
            parameterControllers?.ForEach(e => e.Parameter.WriteValues(model));
            return model;
        }

        private FileInput GetSelectedFileInput()
        {
            // Uses the file picked in the preview list, else the first input file; with no files
            // it returns null.
            var fileItem = ViewModel.SelectedFileItem ?? ViewModel.InputFiles.FirstOrDefault();
            return fileItem != null ? new FileInput(fileItem.ExtendedFileInfo.FullName, fileItem.FileTypeId, fileItem.Folder, fileItem.Tag) : null;
        }

        /// <summary>
        /// The argument must be a file item view model; the cast throws otherwise.
        /// </summary>
        private void OnRemoveFile(object args)
        {
            var fileItemToRemove = (UIFileItemViewModel)args;
            // Removes every entry with the same full path, so duplicates of one path go together;
            // the list is copied first because Remove changes the collection being filtered, and
            // each Remove raises its own collection change.
            foreach (var e in ViewModel.InputFiles.Where(e => e.ExtendedFileInfo.FullName == fileItemToRemove.ExtendedFileInfo.FullName).ToArray())
            {
                ViewModel.InputFiles.Remove(e);
            }
            View.RecalcButtonAllFilesVisibility();
            SetFocusToSkillSearchBox();
        }
        private void OnRemoveAllFiles(object args)
        {
            ViewModel.InputFiles.Clear();
            View.HideAllFilesButtons();
        }

        /// <summary>
        /// The argument is a tuple of the items control, the dragged file item and its target
        /// index. The items source must be an ObservableRangeCollection, or the cast throws;
        /// MoveItem then reorders it, which raises a collection change.
        /// </summary>
        private void OnDropItemRemovableItemControl(object args)
        {
            var removableItemControlInfo = (Tuple<ItemsControl, object, int>)args;
            var itemsControl = removableItemControlInfo.Item1;
            var item = (UIFileItemViewModel)removableItemControlInfo.Item2;
            var itemIndex = removableItemControlInfo.Item3;
            var observableRangeCollection = (ObservableRangeCollection<UIFileItemViewModel>)itemsControl.ItemsSource;
            observableRangeCollection.MoveItem(item, itemIndex);
        }

        /// <summary>
        /// Set keyboard focus to skill search box.
        /// </summary>
        private void SetFocusToSkillSearchBox()
        {
            // Focus is queued on the search box's focus controller, not set at once.
            ViewModel.StringSearchAutocompleteFocusController.EnqueueKeyboardFocus();
        }
        private void OnSelectOutputDirectory(object args)
        {
            // The dialog is disposed when the block ends; only OK with a non-blank path changes
            // the output directory.
            using (var folderDialog = new FolderBrowserDialog())
            {
                folderDialog.RootFolder = Environment.SpecialFolder.MyComputer;
                if (folderDialog.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(folderDialog.SelectedPath))
                {
                    ViewModel.OutputDirectory = folderDialog.SelectedPath;
                    // Marks the directory as chosen by the user.
                    ViewModel.UserSelectedOutputDirectory = true;
                }
            }
        }
        /// <summary>
        /// Going back drops the skill but keeps the input files.
        /// </summary>
        private void OnBackFromParameters(object args)
        {
            ClearSelectedSkill();
        }

        /// <summary>
        /// Cancels every running job and returns to the file view at once, without waiting for the
        /// jobs to stop.
        /// </summary>
        private void OnBackFromInProgress(object args)
        {
            AbortAll();
            ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Populated;
        }
        /// <summary>
        /// Async void adapter for the command binding; other code awaits Run directly.
        /// </summary>
        private async void OnRun(object args)
        {
            await Run(args);
        }

        /// <summary>
        /// Runs the checks in order: activation, missing files, files without a matching skill,
        /// parameter validation, output directory, path template, file count and batch permission,
        /// and cloud consent. Each failed check shows a warning, records telemetry and returns, and
        /// then the runner is prepared and run.
        /// </summary>
        public async Task Run(object args)
        {
            InsightsHelper.TrackEvent("run-started", TelemetryCategory.Usage, new Dictionary<string, string>() { ["Command"] = _selectedCommandMatch.Match, ["FileTypes"] = string.Join(";", ViewModel.InputFiles.FileTypeIds()) }, new Dictionary<string, double>() { ["Files"] = ViewModel.InputFiles.Count });
            Tracker.TrackEvent("run-started", "usage");
            if (!SettingsHelper.IsActivated())
            {
                // Gets an anonymous activation first, so the later checks can read
                // SettingsHelper.Activation.CurrentProduct.
                SettingsHelper.Activation = await ActivationHelper.RequestAnonymousActivation();
            }
            // Only the first missing file is named; the run stops until it is fixed or removed.
            var fileItemViewModel = ViewModel.InputFiles.FirstOrDefault(e => !File.Exists(e.ExtendedFileInfo.FullName));
            if (fileItemViewModel != null)
            {
                AlertHelpers.ShowWarning($"Can't find '{fileItemViewModel.ExtendedFileInfo.FullName}'.{Environment.NewLine}{Environment.NewLine}File might have been moved or renamed?");
                InsightsHelper.TrackEvent("run-failed-cant-find-file", TelemetryCategory.Usage, null, null);
                return;
            }

            // Files the blueprint cannot handle: with 3 the question names the first "and 2 other
            // files" and asks to run without "these files"; with 2 it says "and 1 other file";
            // with 1 there is no suffix and it says "this file". Yes removes them, and the run
            // stops if no files remain.
            var inputFilesWithNoMatchingSkill = _InputFilesNotMatchedByBlueprint();
            if (inputFilesWithNoMatchingSkill.Any())
            {
                var inputFileCount = inputFilesWithNoMatchingSkill.Count();
                InsightsHelper.TrackEvent("run-failed-files-not-matched-by-blueprint", TelemetryCategory.Usage, null, null);
                if (!AlertHelpers.ShowYesNo($"Can't find a matching '{_selectedCommandMatch.Match}' skill for '{inputFilesWithNoMatchingSkill.First().ExtendedFileInfo.FullName}'" + (inputFileCount > 1 ? string.Format(" and {0} other file{1}.", inputFileCount - 1, inputFileCount > 2 ? "s" : "") : "") + " Run without " + (inputFileCount > 1 ? "these files" : "this file") + "?", MessageBoxIconBrushDefaultKeys.Question))
                {
                    return;
                }
                else
                {
                    ViewModel.InputFiles.RemoveRange(inputFilesWithNoMatchingSkill);
                }
                if (!ViewModel.InputFiles.Any()) return;
            }

            // Only visible parameters are validated, matching what
            // GetParameterModel(excludeHidden: true) sends to the run.
            var parameterValidationInfos = _parameterControllers.Where(e => e.Model.Visible).SelectMany(e => e.Parameter.Validate()).ToList();
            if (parameterValidationInfos.Any())
            {
                AlertHelpers.ShowWarning(string.Join(Environment.NewLine, parameterValidationInfos.Select(e => e.ErrorText).ToArray()));
                InsightsHelper.TrackEvent("run-failed-validation", TelemetryCategory.Usage, null, null);
                return;
            }
            // The output directory must be set; the output-directory token passes both the
            // existence and the write check below.
            if (ViewModel.OutputDirectory.IsNullOrEmpty())
            {
                AlertHelpers.ShowWarning("You have to specify an output directory.");
                InsightsHelper.TrackEvent("run-failed-missing-output-directory", TelemetryCategory.Usage, null, null);
                return;
            }
            if (!Directory.Exists(ViewModel.OutputDirectory) && !ViewModel.OutputDirectory.Equals(PathTemplateParserConstants.OutputDirectoryToken, StringComparison.InvariantCultureIgnoreCase))
            {
                AlertHelpers.ShowWarning($"'{ViewModel.OutputDirectory}' is not a valid output directory.");
                InsightsHelper.TrackEvent("run-failed-invalid-output-directory", TelemetryCategory.Usage, null, null);
                return;
            }
            // Write access is tested only for real directories, through
            // FileUtils.IsDirectoryWritable.
            if (!ViewModel.OutputDirectory.Equals(PathTemplateParserConstants.OutputDirectoryToken, StringComparison.InvariantCultureIgnoreCase) 
                && !FileUtils.IsDirectoryWritable(ViewModel.OutputDirectory))
            {
                AlertHelpers.ShowWarning($"You don't have permissions to write to the selected directory '{ViewModel.OutputDirectory}'.");
                InsightsHelper.TrackEvent("run-failed-no-access-to-output-directory", TelemetryCategory.Usage, null, null);
                return;
            }
            if (ViewModel.OutputPathTemplate.IsNullOrEmpty())
            {
                AlertHelpers.ShowWarning($"'You have to specify a path template.");
                InsightsHelper.TrackEvent("run-missing-path-template", TelemetryCategory.Usage, null, null);
                return;
            }
            // The template syntax is checked by PathTemplateParser.Validate.
            if (ViewModel.OutputPathTemplate.IsNullOrEmpty() || !new PathTemplateParser().Validate(ViewModel.OutputPathTemplate))
            {
                AlertHelpers.ShowWarning($"'{ViewModel.OutputPathTemplate}' is not a valid path template.");
                InsightsHelper.TrackEvent("run-invalid-path-template", TelemetryCategory.Usage, null, null);
                return;
            }

            var parameter = GetParameterModel(excludeHidden: true);
            // Cardinality comes from the first alternative's skill with the visible parameter
            // values; a skill that needs two or more files stops when only one is present.
            var cardinality = _blueprint.GetSkill(_blueprint.Alternatives[0].FullId).Cardinality(parameter);
            if (cardinality.IsAtLeastTwoToOne && ViewModel.InputFiles.Count() < 2)
            {
                AlertHelpers.ShowWarning("This skill requires 2 or more files.");
                InsightsHelper.TrackEvent("run-failed-skill-requires-two-or-more-files", TelemetryCategory.Usage, null, null);
                return;
            }
            
            // Skills that take one file at a time need batch permission to run with several files.
            // Without it, the user may keep only the first file and carry on, or open the plans;
            // closing the plans with a retry starts OnRun again from the top.
            if (!cardinality.IsAtLeastTwoToOne
                && !cardinality.IsAtLeastXToOne
                && ViewModel.InputFiles.Count() > 1
                && !SettingsHelper.Activation.CurrentProduct.AllowBatchProcessing)
            {
                InsightsHelper.TrackEvent("showing-not-allowed-to-convert-more-than-one", TelemetryCategory.Usage, null, null);
                if (AlertHelpers.ShowNotAllowedToConvertMoreThanOne(ViewModel.InputFiles[0].ExtendedFileInfo.Title, ViewModel.SkillVerb))
                {
                    InsightsHelper.TrackEvent("selected-convert-first", TelemetryCategory.Usage, null, null);
                    ViewModel.InputFiles.RemoveRange(ViewModel.InputFiles.Skip(1).ToList());
                }
                else
                {
                    InsightsHelper.TrackEvent("selected-show-plans", TelemetryCategory.Usage, null, null);
                    await ShowSelectPlanAndRegisterAsync(reasonForShowingPlans: UISelectPlanAndRegisterViewModel.ReasonsForShowingPlans.NotAllowedToConvertMoreThanOne, onReturn: tryAgain =>
                    {
                        if (tryAgain)
                        {
                            OnRun(null);
                        }
                    });
                    return;
                }
            }
            // Consent is asked only for cloud skills; declining stops the run.
            if (!CheckForCloudConsent()) return;

            // Built from the files that remain after the removals above.
            var solution = new Solution(ViewModel.InputFiles.ToFileInput(), _blueprint, _selectedSkillManifest.FullId, parameter);
            var runner = new Runner(ViewModel, solution, parameter);
            try
            {
                // The runner's own validation; any exception it throws is shown and stops the run.
                var parameterValidationErrors = runner.Validate(parameter);
                if (parameterValidationErrors != null && parameterValidationErrors.Any())
                {
                    AlertHelpers.ShowWarning(string.Join(Environment.NewLine, parameterValidationErrors.Select(e => e.ErrorText)));
                    return;
                }
            }
            catch (Exception ex)
            {
                AlertHelpers.ShowException(ex);
                return;
            }
            // Job list, counters and rating are reset before Prepare, so progress and rating views
            // start empty for this run.
            ViewModel.Jobs = new ObservableCollection<UIJobViewModel>();
            ViewModel.JobsCount = 0;
            ViewModel.JobsFinished = 0;
            ViewModel.JobsDone = 0;
            ViewModel.SessionRating = 0;
            try
            {
                ViewModel.LoadingProgressLabel = "Preparing";
                var progress = new Progress<int>();
                progress.ProgressChanged += new EventHandler<int>((sender, i) =>
                {
                    ViewModel.LoadingProgressValue = i;
                });
                ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Loading;
                // Prepare registers the session; its progress reports drive the loading bar.
                await runner.Prepare(progress);
            }
            catch (UnlimitedSkillJobCreditLimitException)
            {
                ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Populated;
                InsightsHelper.TrackEvent("showing-unlimited-skill-job-credit-limit", TelemetryCategory.Usage, null, null);
                await ShowSelectPlanAndRegisterAsync(reasonForShowingPlans: UISelectPlanAndRegisterViewModel.ReasonsForShowingPlans.UnlimitedSkillJobCreditLimit, onReturn: tryAgain =>
                {
                    if (tryAgain)
                    {
                        OnRun(null);
                    }
                });
                return;
            }
            catch (NotEnoughCreditsException ex)
            {
                ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Populated;
                await ShowNotEnoughCreditsAsync(ex,onReturn: async tryAgain =>
                {
                    if (tryAgain)
                    {
                        await Run(null);
                    }
                });
                return;
            }
            catch (Exception ex)
            {
                ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Populated;
                ex.ToExceptionless().AddObject(new { Class = nameof(UIMainWindowController), Method = nameof(Run), Part = nameof(runner.Prepare) }).Submit();
                AlertHelpers.ShowError("Failed to register skill session with our license server. Please try again.");
                return;
            }
            finally
            {
                ViewModel.LoadingProgressValue = 0;
                ViewModel.LoadingProgressLabel = null;
            }
            try
            {
                // ExecutedSkillsInSession is counted before the run, so the exit feedback and exit
                // pitch see a started run even if it fails.
                ViewModel.ViewState = UIMainWindowViewModel.ViewStates.InProgress;
                ViewModel.ExecutedSkillsInSession++;
                await runner.Run();
                InsightsHelper.TrackEvent("run-ended", TelemetryCategory.Usage, null, null);
            }
            catch (Exception ex)
            {
                ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Populated;
                ex.ToExceptionless().AddObject(new { Class = nameof(UIMainWindowController), Method = nameof(Run), Part = nameof(runner.Run) }).Submit();
                AlertHelpers.ShowException(ex);
                return;
            }
        }

        /// <summary>
        /// Returns TRUE if the specified path can have files written to it.
        /// </summary>
        /// <exception cref="ArgumentException">Path specified is not a valid directory</exception>
        public bool IsDirectoryWritable(string dirPath, bool throwIfFails = false)
        {
            // Creates a randomly named file in the directory with DeleteOnClose, so disposing it
            // at the end of the using block removes it again. Any exception gives false, or is
            // rethrown when throwIfFails is set.
            try
            {
                using (var fs = File.Create(
                    Path.Combine(
                        dirPath,
                        Path.GetRandomFileName()
                    ),
                    1,
                    FileOptions.DeleteOnClose)
                )
                { }
                return true;
            }
            catch
            {
                if (throwIfFails)
                    throw;
                else
                    return false;
            }
        }

        /// <summary>
        /// Records the required credits and balance in telemetry, then opens the plans for the
        /// NotEnoughCredits reason.
        /// </summary>
        private async Task ShowNotEnoughCreditsAsync(NotEnoughCreditsException ex, Action<bool> onReturn)
        {
            InsightsHelper.TrackEvent("showing-not-enough-credits", TelemetryCategory.Usage, new Dictionary<string, string>() { { nameof(ex.CreditsRequired), ex.CreditsRequired.ToString() }, { "CreditBalance", ex.CreditsBalance.ToString() } });
            Tracker.TrackEvent("showing-not-enough-credits", "usage", string.Format("{0}:{1}", ex.CreditsRequired, ex.CreditsBalance));
            await ShowSelectPlanAndRegisterAsync(ex.CreditsRequired, ex.CreditsBalance, onReturn, reasonForShowingPlans: UISelectPlanAndRegisterViewModel.ReasonsForShowingPlans.NotEnoughCredits);
        }

        /// <summary>
        /// Does nothing while a blocking dialog is already open, so a second request cannot stack
        /// dialogs. The controller's callback restores the state that was active before and passes
        /// the result to onReturn.
        /// </summary>
        public async Task ShowSelectPlanAndRegisterAsync(int creditsRequired = 0, int creditBalance = 0, Action<bool> onReturn = null, UISelectPlanAndRegisterViewModel.ReasonsForShowingPlans reasonForShowingPlans = UISelectPlanAndRegisterViewModel.ReasonsForShowingPlans.None)
        {
            if (ViewModel.ViewState == UIMainWindowViewModel.ViewStates.BlockingDialog)
                return;
            var previousViewState = ViewModel.ViewState;
            var controller = new UISelectPlanAndRegisterController(this, creditsRequired, creditBalance, isSuccess =>
            {
                ViewModel.ViewState = previousViewState;
                onReturn?.Invoke(isSuccess);
            }, reasonForShowingPlans);
            try
            {
                // Loading covers the controller's InitAsync; the finally block sets BlockingDialog
                // even when that call throws.
                ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Loading;
                await controller.InitAsync();
            }
            finally
            {
                ViewModel.ViewState = UIMainWindowViewModel.ViewStates.BlockingDialog;
            }
        }
        /// <summary>
        /// With Polly, an IOException is retried twice, two seconds apart: up to three attempts and
        /// about four seconds of waiting. Other exceptions pass through at once.
        /// </summary>
        private Task<FileType> GetMatchingFileTypeWithRetry(FileInfo fileInfo, List<FileType> fileTypes)
        {
            return Policy.Handle<IOException>()
                .WaitAndRetryAsync(2, retryAttempt => TimeSpan.FromSeconds(2))
                .ExecuteAsync(async () => await FileTypeDetector.GetBestMatch(fileInfo, fileTypes));

        }
        /// <summary>
        /// True for non-cloud skills; otherwise the consent dialog decides, and it is told whether
        /// more than one file is involved.
        /// </summary>
        private bool CheckForCloudConsent()
        {
            return !ViewModel.IsCloudSkill || ApplicationUtils.AskForCloudConsent(ViewModel.InputFiles.Count > 1);
        }

        /// <summary>
        /// On first start it records the version, sets LastUpdated one day back and returns false
        /// without saving. On a version change it stores the new version with the current time,
        /// saves and returns true. With the same version it returns true while LastUpdated lies
        /// within the last 24 hours, for example true for an update at 10:00 seen at 09:00 the next
        /// day, false at 11:00.
        /// </summary>
        private bool IfDidJustUpdate()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            if (string.IsNullOrEmpty(Core.Properties.Settings.Default.LastVersion))
            {
                Core.Properties.Settings.Default.LastUpdated = DateTime.Now.AddDays(-1);
                Core.Properties.Settings.Default.LastVersion = version;
                return false;
            }
            else if (version != Core.Properties.Settings.Default.LastVersion)
            {
                Core.Properties.Settings.Default.LastUpdated = DateTime.Now;
                Core.Properties.Settings.Default.LastVersion = version;
                Core.Properties.Settings.Default.Save();

                return true;
            }
            else if (Core.Properties.Settings.Default.LastUpdated >= DateTime.Now.AddDays(-1))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Shuts the application down directly, not through WindowCloseRequest_Execute.
        /// </summary>
        private void OnExit(object args)
        {
            Application.Current.Shutdown();
        }
        public async void OnReset(object args)
        {
            await Reset(args);
        }

        public void OnAbort(object args)
        {
            AbortAll();
        }

        /// <summary>
        /// Clears skill and files and returns to the empty search. When an argument is given it
        /// must be a FileInfo array, or the cast throws; those files are then added as new input.
        /// </summary>
        public async Task Reset(object args)
        {
            ClearSelectedSkill();
            ClearSelectedFiles();
            ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Populated;
            ViewModel.SearchMode = UIMainWindowViewModel.SearchModes.Default;
            if (args != null)
            {
                var fileInfos = (FileInfo[])args;
                var inputFilesToAdd = await ProcessInputPathsBeforeAdd(fileInfos.Select(e => e.FullName).ToArray(), false);
                ViewModel.TryAddInputFiles(inputFilesToAdd);
                SetFocusToSkillSearchBox();
            }
        }

        private void OnSuggestMissingSkill(object args)
        {
            ApplicationUtils.OpenSuggestMissingSkill();
        }

        /// <summary>
        /// Loads the skill categories for the current file types and switches to the command list
        /// only when the request succeeds; each entry selects through OnSelectByCommandMatches. The
        /// finally block sets Populated in every case.
        /// </summary>
        private async Task OnShowMatches(object args)
        {
            ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Loading;
            try
            {
                var result = await _pluginManager.GetCategoryListAsync(ViewModel.InputFiles.FileTypeIds(), "en");
                ViewModel.FileSkillCategories = result.Select(e => new CategoryViewModel
                {
                    Category = e.Category,
                    Skills = e.Skills.Select(f => new UISkillReferenceViewModel
                    {
                        Category = e.Category,
                        Command = f.Command,
                        Description = f.Description,
                        Label = f.Label,
                        OnSelectSkill = ViewModel.OnSelectByCommandMatches
                    }).ToList()

                }).ToList();
                ViewModel.SearchMode = UIMainWindowViewModel.SearchModes.CommandList;
            }
            catch (Exception ex)
            {
                AlertHelpers.ShowError("Internal error");
                ex.ToExceptionless().Submit();
            }
            finally
            {
                ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Populated;
            }
        }

        /// <summary>
        /// Cancels each job's token source; with no jobs nothing happens.
        /// </summary>
        private void AbortAll()
        {
            ViewModel.Jobs?.ForEach(job => job.CancellationTokenSource.Cancel());
        }

        /// <summary>
        /// Stops once a preview has failed, until a file change, a resize or a new skill clears the
        /// flag. It cancels the render in flight, starts a new one with all parameter values
        /// including hidden ones, and clears _previewCts only if no newer call has replaced it
        /// meanwhile.
        /// </summary>
        private async Task UpdatePreviewAsync()
        {
            if (ViewModel.GeneratePreviewFailed)
            {
                return;
            }
            _previewCts?.Cancel();
            var newCts = new CancellationTokenSource();
            _previewCts = newCts;
            ViewModel.GeneratePreviewFailed = false;
            try
            {
                await _previewController.UpdatePreviewAsync(GetParameterModel(excludeHidden: false), _previewCts.Token).ConfigureAwait(false);
            }
            catch (TaskCanceledException) { } // This exception is thrown when cancellation was requrested through the CancellationToken - but not an error at all and can safely be ignored.
            catch (Exception ex)
            {
                ex.ToExceptionless().AddTags("preview").Submit();
                ViewModel.GeneratePreviewFailed = true;
            }
            if (_previewCts == newCts)
            {
                _previewCts = null;
            }
        }

        /// <summary>
        /// Switches the preview to the file picked in the list with the current parameters; the
        /// failure flag is cleared first so a new file gets its own attempt.
        /// </summary>
        private async void OnPreviewFileListSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            ViewModel.GeneratePreviewFailed = false;
            try
            {
                await _previewController.SetCurrentFileInputAsync(GetSelectedFileInput(), GetParameterModel()).ConfigureAwait(false);
            }
            catch (TaskCanceledException) { } // This exception is thrown when cancellation was requrested through the CancellationToken - but not an error at all and can safely be ignored.
            catch (Exception ex)
            {
                ex.ToExceptionless().AddTags("preview").Submit();
                ViewModel.GeneratePreviewFailed = true;
            }
        }

        /// <summary>
        /// Sends the new container size to the preview; without a preview controller only the
        /// failure flag is cleared.
        /// </summary>
        private async void OnPreviewPanelSizeChanged(object args)
        {
            ViewModel.GeneratePreviewFailed = false;
            if (_previewController != null)
            {
                var width = View.PreviewContainerSize.Width;
                var height = View.PreviewContainerSize.Height;
                try
                {
                    await _previewController.SetPreviewSizeAsync(width, height).ConfigureAwait(false);
                }
                catch(TaskCanceledException) { } // This exception is thrown when cancellation was requrested through the CancellationToken - but not an error at all and can safely be ignored.
                catch (Exception ex)
                {
                    ex.ToExceptionless().AddTags("preview").Submit();
                    ViewModel.GeneratePreviewFailed = true;
                }
            }
        }

        /// <summary>
        /// Handles the request to close the window.
        /// 1. Sets IsClosing to prevent handling the close request twice.
        /// 2. Aborts all running jobs.
        /// 3. Asks for feedback if no skill was run in this session, otherwise may show the exit pitch;
        /// if the user chooses to register, the window stays open and the plans are shown.
        /// 4. Stores the window size and position and records aborted searches.
        /// 5. Offers to install an available update.
        /// 6. Closes the window.
        /// </summary>
        private async void WindowCloseRequest_Execute(object parameter)
        {
            // Requests without a window argument are ignored.
            var window = parameter as Window;
            if (window == null)
            {
                return;
            }
            // IsClosing blocks a second close request while this one awaits dialogs or network
            // calls.
            if (!ViewModel.IsClosing)
            {
                ViewModel.IsClosing = true;
                // Lets the close request return to its caller before the dialogs and cleanup run.
                await Task.Yield();
                AbortAll();
                // The feedback dialog and the exit pitch are exclusive: the pitch is considered
                // only when no feedback dialog was shown.
                if (!CheckForFeedbackOnExit())
                {
                    if (await ShowExitPitch())
                    {
                        // Choosing to register keeps the window open; IsClosing is reset so a
                        // later close runs the whole sequence again.
                        ViewModel.IsClosing = false;
                        await ShowSelectPlanAndRegisterAsync();
                        return;
                    }
                }
                _windowTracker.OnWindowClose();
                await _telemetrySearchRecorder.TriggerAbortedAsync();
                await CheckForUpdatesOnExitAsync();
                window.Close();
            }
        }

        /// <summary>
        /// Shown at most once: only when it was never shown, the user has no activation or an
        /// anonymous one, a command was selected and at least one skill ran. A failed product
        /// lookup or a zero count returns false and leaves the pitch unshown. The result is true
        /// only when the user chooses to register.
        /// </summary>
        private async Task<bool> ShowExitPitch()
        {
            if (!Core.Properties.Settings.Default.ShownExitPitch)
            {
                if ((SettingsHelper.Activation?.IsAnonymous ?? true) && !string.IsNullOrEmpty(ViewModel.LastCommandText)
                    && ViewModel.ExecutedSkillsInSession > 0)
                {
                    var licenseService = ActivationHelper.GetLicenseService();
                    int fileTypeCount = 0;
                    int skillCount = 0;
                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        var products = await licenseService.GetProductsAsync();
                        // Single throws when the product is missing; the catch turns that into
                        // false.
                        var product = products.Products.Single(e => e.Key == "PERSONAL_1M_UNLIMITED");
                        fileTypeCount = product.FileTypes;
                        skillCount = product.Skills;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    finally
                    {
                        Cursor.Current = Cursors.Default;
                    }
                    if (fileTypeCount == 0 || skillCount == 0)
                    {
                        return false;
                    }
                    // Marked shown only once the pitch is actually displayed.
                    Core.Properties.Settings.Default.ShownExitPitch = true;
                    InsightsHelper.TrackEvent("showing-exit-pitch", TelemetryCategory.Usage);
                    var result = AlertHelpers.ShowExitPitch(ViewModel.LastCommandText, fileTypeCount, skillCount);
                    InsightsHelper.TrackEvent(result ? "showing-exit-pitch-register" : "showing-exit-pitch-exit", TelemetryCategory.Usage);
                    return result;
                }
            }
            return false;
        }

        private bool CheckForFeedbackOnExit()
        {
            // Shown only in the file view, while the setting allows it, when the user searched but
            // ran no skill. It returns true once the dialog is shown, whatever the answer, and the
            // "Never ask again" footer turns the setting off.
            if (ViewModel.ViewState == UIMainWindowViewModel.ViewStates.Populated && Core.Properties.Settings.Default.ShowExitFeedbackMessage && ViewModel.ExecutedSkillsInSession == 0 && ViewModel.SearchesInSession > 0)
            {
                InsightsHelper.TrackEvent("no-skills-in-session-dialog", TelemetryCategory.Usage, null, null);
                Tracker.TrackEvent("no-skills-in-session-dialog", "usage");
                if (AlertHelpers.ShowYesNoWithFooterButton("It looks like you didn't find the skill you where searching for. Would you like to have one of our team members help you?", "Never ask again", _ =>
                {
                    Core.Properties.Settings.Default.ShowExitFeedbackMessage = false;
                }))
                {
                    ApplicationUtils.OpenConcierge("", "(none)");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs only with auto-update on and updates not suppressed by the runtime parameters. When
        /// GetMajorPartUpdated reports B, Yes downloads and starts the update now, and No flags it
        /// for installation on the next start.
        /// </summary>
        private async Task CheckForUpdatesOnExitAsync()
        {
            if (!ApplicationUpdater.IsAutoUpdateEnabled)
                return;

            var availableVersion = await GetLatestAvailableVersionOnServer(ApplicationUpdater.UriLatestXmlOnServer);
            var installedVersion = ApplicationUpdater.GetInstalledVersion();

            if (ApplicationUpdater.GetMajorPartUpdated(availableVersion.Version, installedVersion) == EnmMajorPartUpdated.B && !RuntimeParameters.SuppressUpdate)
            {
                if (MessageBoxService.Show(BuildMessageBoxInformationUpdateMajor()) == MessageBoxButton.Yes)
                {
                    await DownloadAndStartUpdate(ViewModel, availableVersion);
                }
                else
                {
                    ApplicationUpdater.IsNeedInstallNewVersion = true;
                }
            }
        }

        /// <summary>
        /// Question used when an update is offered at exit; Yes and No map to the two outcomes in
        /// CheckForUpdatesOnExitAsync.
        /// </summary>
        internal static MessageBoxInfo BuildMessageBoxInformationUpdateMajor()
        {
            return new MessageBoxInfo
            {
                IconBrushKey = null,
                Title = "Install new version of Valbera?",
                Content = "A new version of Valbera is available. Please select YES to install the new version immediately. Select NO to install the new version next time you start the application.",
                Buttons = MessageBoxButtons.YesNo
            };
        }

        public Window GetWindow() => View;

        /// <summary>
        /// Evaluates ShowIf-expressions for the parameters and related skills, sets them visible or invisible accordingly.
        /// </summary>
        private void UpdateShowIf()
        {
            // Lazy, so the parameter model is built only if some expression exists, and parameters
            // and related skills are judged against the same snapshot (hidden values included). A
            // failing expression goes to ShowExceptionIfDebug and leaves that item's visibility as
            // it was.
            var expressionEvaluator = new Lazy<ExpressionEvaluator>(() => new ExpressionEvaluator(GetParameterModel(false)));
            if (_parameterControllers != null)
            {
                foreach (var parameterController in _parameterControllers.Where(e => e.Parameter.ShowIfExpression != null).ToArray())
                {
                    try
                    {
                        parameterController.Model.Visible = expressionEvaluator.Value.Eval<bool>(parameterController.Parameter.ShowIfExpression);
                    }
                    catch (Exception ex)
                    {
                        AlertHelpers.ShowExceptionIfDebug(ex);
                    }
                }
            }
            if (ViewModel.Related?.Any() == true)
            {
                foreach (var skillReferenceViewModel in ViewModel.Related.Where(e => e.ShowIfExpression != null).ToArray())
                {
                    try
                    {
                        skillReferenceViewModel.Visible = expressionEvaluator.Value.Eval<bool>(skillReferenceViewModel.ShowIfExpression);
                    }
                    catch (Exception ex)
                    {
                        AlertHelpers.ShowExceptionIfDebug(ex);
                    }
                }
            }

        }
        /// <summary>
        /// Works only in the file view. A file drop list on the clipboard wins; otherwise text is
        /// tried before an image. Text pasted while a text box has focus is left to the text box by
        /// not marking the event handled.
        /// </summary>
        private async Task OnPasteFiles(object args)
        {
            var pasteArgs = (PasteFilesEventArgs)args;
            if (ViewModel.ViewState != UIMainWindowViewModel.ViewStates.Populated)
            {
                return;
            }
            if (Clipboard.ContainsFileDropList())
            {
                var droppedFiles = Clipboard.GetFileDropList();
                // The clipboard's StringCollection is copied into an array for AddFiles.
                var paths = new string[droppedFiles.Count];
                droppedFiles.CopyTo(paths, 0);
                await AddFiles(paths, "files-added-from-clipboard");
                pasteArgs.Handled = true;
            }
            else
            {
                // Each entry pairs a clipboard check with an import and the file extension it
                // produces; only entries whose check passes are kept, in this order.
                var imports = new List<(Func<bool> CanImport, Func<Task> DoImport, string Ext)>()
                {
                    ( () => Clipboard.ContainsText(System.Windows.TextDataFormat.Text), ImportAsText, "txt"),
                    (Clipboard.ContainsImage, ImportAsImage, "png")
                }.Where(e => e.CanImport()).ToList();
                if (imports.Any())
                {
                    var first = imports.First();
                    if (first.Ext == "txt" && pasteArgs.FocusElementIsTextBox)
                    {
                        return;
                    }
                    pasteArgs.Handled = true;
                    await first.DoImport();
                }
            }
        }
        /// <summary>
        /// Writes the clipboard text to a named temp file and adds that file like any other input.
        /// </summary>
        private async Task ImportAsText()
        {
            var tempFilePath = IntegrationUtils.GetNamedTempFilePath("Clipboard", "txt");
            var text = Clipboard.GetText(System.Windows.TextDataFormat.Text);
            File.WriteAllText(tempFilePath, text);
            await AddFiles(new string[] { tempFilePath }, "files-added-from-clipboard");
        }
        /// <summary>
        /// Encodes the clipboard image as PNG into a named temp file and adds the path.
        /// </summary>
        private async Task ImportAsImage()
        {
            var tempFilePath = IntegrationUtils.GetNamedTempFilePath("Clipboard", "png");
            var image = Clipboard.GetImage();
            if (image != null)
            {
                using (var fileStream = new FileStream(tempFilePath, FileMode.Create))
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(image));
                    encoder.Save(fileStream);
                }
            }
            await AddFiles(new string[] { tempFilePath }, "files-added-from-clipboard");
        }
        /// <summary>
        /// Builds the single Help menu. Its items depend on the activation (Tell a Friend), debug
        /// mode (Debug submenu) and store builds (no update check).
        /// </summary>
        private void BuildWindowMenu()
        {
            // Menu commands register their key bindings through this flag.
            var menu = new MenuItemsCollection { AutoRegisterKeyBindings = true };
            var helpMenu = new vmMenuItemsContainer
            {
                Header = "Help",
                Items = new MenuItemsCollection
                {
                    new vmMenuItem { Header = "What's New?", Command = new DelegateCommand(OnWhatsNew) }
                }
            };
            if (SettingsHelper.Activation != null && !SettingsHelper.Activation.IsAnonymous)
            {
                helpMenu.Items.Add(new vmMenuItem { Header = "Tell a Friend",  Command = new DelegateCommand(OnTellAFriend) });
            }
            helpMenu.Items.Add(new vmMenuItem { Header = "Suggest a New Skill",  Command = new DelegateCommand(OnSuggestMissingSkill) });
            // Debug builds get items that force view states or open dialogs with sample data.
            if (CoreUtils.IsDebugMode())
            {
                helpMenu.Items.Add(new vmMenuItem
                {
                    Header = "Debug",
                    Items = new List<object>
                    {
                        new vmMenuItem
                        {
                            Header = "Toggle Grid",
                            Command = new DelegateCommand(_ => ViewModel.DebugShowGrid = !ViewModel.DebugShowGrid),
                        },
                        new vmMenuItem
                        {
                            Header = "Settings",
                            Items = new List<object>
                            {
                                new vmMenuItem
                                {
                                    Header = "Command Line Alias",
                                    Command = new DelegateCommand(_ => new UIManageCommandLineAliasController().GetWindow().ShowDialog())
                                }
                            }
                        },
                        new vmMenuItem
                        {
                            Header = "Views",
                            Items = new List<object>
                            {
                                new vmMenuItem
                                {
                                    Header = "UILoading",
                                    Command = new DelegateCommand(_ => ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Loading)
                                },
                                new vmMenuItem
                                {
                                    Header = "UIDownloadUpdates",
                                    Command = new DelegateCommand(_ => ViewModel.ViewState = UIMainWindowViewModel.ViewStates.UpdatesDownloading)
                                },
                                new vmMenuItem
                                {
                                    Header = "UIDropZones",
                                    Command = new DelegateCommand(_ => ViewModel.ViewState = UIMainWindowViewModel.ViewStates.ReadyToAcceptFiles)
                                },
                                new vmMenuItem
                                {
                                    Header = "UISelectPlanAndRegister",
                                    Items = new List<object>
                                    {
                                        new vmMenuItem
                                        {
                                            Header ="NotEnoughCredits",
                                            Command = new AsyncDelegateCommand(async _ =>
                                            {
                                                await ShowSelectPlanAndRegisterAsync(reasonForShowingPlans: UISelectPlanAndRegisterViewModel.ReasonsForShowingPlans.NotEnoughCredits);
                                            })
                                        },
                                        new vmMenuItem
                                        {
                                            Header ="UnlimitedSkillJobCreditLimit",
                                            Command = new AsyncDelegateCommand(async _ =>
                                            {
                                                await ShowSelectPlanAndRegisterAsync(reasonForShowingPlans: UISelectPlanAndRegisterViewModel.ReasonsForShowingPlans.UnlimitedSkillJobCreditLimit);
                                            })
                                        },
                                    }
                                },
                            }
                        },
                        new vmMenuItem
                        {
                            Header = "Alerts",
                            Items = new List<object>
                            {
                                new vmMenuItem
                                {
                                    Header = "ShowException",
                                    Command = new DelegateCommand(_ => AlertHelpers.ShowExceptionIfDebug(new Exception("Exception message"), "Header", "Window title"))
                                },
                                new vmMenuItem
                                {
                                    Header = "ShowOpenConciergeOnSkillException",
                                    Command = new DelegateCommand(_ => AlertHelpers.ShowOpenConciergeOnSkillException(new Exception("This is a nasty exception message."), @"C:\foo\bar.gif", Guid.NewGuid(), "convert to x"))
                                },
                                new vmMenuItem
                                {
                                    Header = "ShowCreateShortcut",
                                    Command = new DelegateCommand(_ => AlertHelpers.ShowCreateShortcut("Convert to Jpeg", ".html", @"C:\Desktop\"))
                                },
                                new vmMenuItem
                                {
                                    Header = "ShowCreateHotkey",
                                    Command = new DelegateCommand(_ => AlertHelpers.ShowCreateHotkey("Convert to Jpeg", ".html"))
                                },
                                new vmMenuItem
                                {
                                    Header = "ShowExitPitch",
                                    Command = new DelegateCommand(_ => AlertHelpers.ShowExitPitch("convert to gif",123,123456))
                                },
                                new vmMenuItem
                                {
                                    Header = "AskForCloudConsent",
                                    Command = new DelegateCommand(_ => ApplicationUtils.AskForCloudConsent(true,true))
                                },
                                new vmMenuItem
                                {
                                    Header = "ShowNotAllowedToConvertMoreThanOne",
                                    Command = new DelegateCommand(_ => AlertHelpers.ShowNotAllowedToConvertMoreThanOne("HelloWorld.pdf", "Split"))
                                },
                            }
                        },
                    }
                });
            }
            // Store builds have no manual update check.
            if (!Core.StoreHelper.IsWindowsStore)
                helpMenu.Items.Add(new vmMenuItem { Header = "Check for Updates", Command = new AsyncDelegateCommand(OnCheckForUpdates) });
            helpMenu.Items.Add(new vmMenuItem { Header = "Plans",  Command = new AsyncDelegateCommand(async (_) => await ShowSelectPlanAndRegisterAsync()) });
            helpMenu.Items.Add(new vmMenuItem { Header = "Billing",  Command = new AsyncDelegateCommand(async (_) => await OpenBillingUrlAsync()) });
            helpMenu.Items.Add(new vmMenuItem
            {
                Header = "Manage",
                Items = new List<object>
                {
                    new vmMenuItem { Header = "Hotkeys",  Command = new DelegateCommand(_ =>
                    {
                        new UIManageHotkeysController().GetWindow().ShowDialog();
                    }) },
                    new vmMenuItem { Header = "Trigger Folders",  Command = new DelegateCommand(_ =>
                    {
                        new UIManageTriggerFoldersController().GetWindow().ShowDialog();
                    }) },
                    new vmMenuItem { Header = "Command Line Aliases",  Command = new DelegateCommand(_ =>
                    {
                        new UIManageCommandLineAliasController().GetWindow().ShowDialog();
                    }) },
                }
            });
            helpMenu.Items.Add(new vmMenuItem { Header = "About",  Command = new DelegateCommand(OnAbout) });
            menu.Add(helpMenu);
            ViewModel.WindowMenu = menu;
        }

        /// <summary>
        /// Users with no activation or an anonymous one get the plans instead. Otherwise the
        /// billing address is fetched for the activation id, with the wait cursor restored in the
        /// finally block even on the early returns; an empty result shows a warning.
        /// </summary>
        private async Task OpenBillingUrlAsync()
        {
            string billingUrl;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                var activation = SettingsHelper.Activation;

                if (activation == null)
                {
                    await ShowSelectPlanAndRegisterAsync();
                    return;
                }
                else if (activation.IsAnonymous)
                {
                    await ShowSelectPlanAndRegisterAsync();
                    return;
                }

                var licenseService = ActivationHelper.GetLicenseService();
                billingUrl = await licenseService.GetBillingUrlAsync(activation.ActivationId);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            if (string.IsNullOrEmpty(billingUrl))
            {
                AlertHelpers.ShowWarning("Unable to find any previous purchase or subscription for this account.");
                return;
            }
            ApplicationUtils.OpenWebpage(billingUrl);
        }

        /// <summary>
        /// Adds the activation email to the feedback address, URL-encoded (for example "@" becomes
        /// "%40"), when one is known.
        /// </summary>
        private void OnFeedback(object obj)
        {
            var url = Core.Properties.Resources.FeedbackUrl;
            var activation = SettingsHelper.Activation;
            if (activation != null && !string.IsNullOrEmpty(activation.Email))
            {
                url += "?email=" + WebUtility.UrlEncode(activation.Email);
            }
            ApplicationUtils.OpenWebpage(url);
        }

        private void OnWhatsNew(object obj)
        {
            ApplicationUtils.ShowWhatsNew();
        }

        private async Task OnCheckForUpdates(object obj)
        {
            var availableVersion = await GetLatestAvailableVersionOnServer(ApplicationUpdater.UriLatestXmlOnServer);
            var installedVersion = ApplicationUpdater.GetInstalledVersion();
            Version availableVersionRevisionNotTake = new Version(availableVersion.Version.Major,
                                                            availableVersion.Version.Minor,
                                                            availableVersion.Version.Build);

            Version installedVersionRevisionNotTake = new Version(installedVersion.Major,
                                                                  installedVersion.Minor,
                                                                  installedVersion.Build);

            if (availableVersionRevisionNotTake > installedVersionRevisionNotTake)        //New Version is Available!
            {
                var alertString = "A new version of Valbera is available" + Environment.NewLine +
                                    $"Current version: {installedVersion}" + Environment.NewLine +
                                    $"Available version: {availableVersion.Version}" + Environment.NewLine +
                                    "Do you want install this version now?";

                var result = MessageBoxService.Show(
                    new MessageBoxInfo()
                    {
                        IconBrushKey = null,
                        Title = "Install new version now?",
                        Content = alertString,
                        Buttons = MessageBoxButtons.YesNo,
                    });

                if (result == MessageBoxButton.Yes)
                {
                    //Get the new latest version on the server
                    await GetLatestAvailableVersionOnServer(ApplicationUpdater.UriLatestXmlOnServer).ConfigureAwait(false);

                    //Download and start update
                    await DownloadAndStartUpdate(ViewModel, availableVersion);
                }
            }
            else
            {
                AlertHelpers.ShowInfo("You have the latest version of Valbera.");
            }
        }

        /// <summary>
        /// Opens the About window as a modal dialog.
        /// </summary>
        private void OnAbout(object obj)
        {
            var controller = new UIAboutWindowController(this);
            controller.GetWindow().ShowDialog();
        }

        /// <summary>
        /// Dropped paths get the full processing (extension prompts, natural sort), are added, and
        /// the drop zone state is reset.
        /// </summary>
        private async Task OnDropFiles(object args)
        {
            var dropArgs = (DropFilesEventArgs)args;
            var inputFilesToAdd = await ProcessInputPathsBeforeAdd(dropArgs.Files, false);
            InsightsHelper.TrackEvent("files-added-dropped", TelemetryCategory.Usage, new Dictionary<string, string>() { ["FileTypes"] = string.Join(";", inputFilesToAdd.Select(a => a.FileTypeId)) }, new Dictionary<string, double>() { ["Files"] = inputFilesToAdd.Count() });
            ViewModel.TryAddInputFiles(inputFilesToAdd);
            ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Populated;
            ResetDropViewModel();
        }

        /// <summary>
        /// Only for an empty file list. The dragged paths are processed silently, without prompts
        /// or sorting, to show their count, extensions and matching commands. Without any file type
        /// ids it stops and leaves the drop zone visible.
        /// </summary>
        private async Task OnDropEnter(object args)
        {
            if (ViewModel.InputFiles.Any())
                return;
            ViewModel.ViewState = UIMainWindowViewModel.ViewStates.ReadyToAcceptFiles;
            var dropArgs = (DropFilesEventArgs)args;
            ViewModel.DroppingFileCount = dropArgs.Files.Length;
            var inputFilesToAdd = await ProcessInputPathsBeforeAdd(dropArgs.Files, true);
            ViewModel.DroppingFileExtensions = inputFilesToAdd.Select(e => FileUtils.GetExtension(e.FileName)).Distinct().ToArray();
            var fileTypeIds = inputFilesToAdd.Select(e => e.FileTypeId).Distinct().OrderBy(e => e).ToList();
            if (!fileTypeIds.Any())
                return;
            var joinedFileTypeIds = string.Join(";", fileTypeIds);
            _currentDropFileTypeIds = joinedFileTypeIds;
            // Cleared at once so recommendations from an earlier drag are not shown while this
            // request runs.
            ViewModel.DropRecommendations = new ObservableCollection<UIRecommendationViewModel>();
            try
            {
                var query = new CommandRecommendationsService.CommandRecommendationsQuery(CoreUtils.ClientKey!.Value, 3, 3, fileTypeIds, "en");
                var recommendations = await _recommendationsService.GetCommandRecommendations(query);
                // A later drag of other file types has taken over the drop zone.
                if (_currentDropFileTypeIds != joinedFileTypeIds)
                    return;
                ViewModel.DropRecommendations = new ObservableCollection<UIRecommendationViewModel>();
                ViewModel.DroppingFileSkills = recommendations.TotalCount;
                lock (_recommendationsLock)
                {
                    foreach (var kvp in recommendations.Commands)
                    {
                        foreach (var commandRecommendation in kvp.Value)
                        {
                            // Choosing a recommendation adds the files processed at drag enter,
                            // selects the command as an interest or a recommendation, and marks
                            // the drag event handled.
                            ViewModel.DropRecommendations.Add(new UIRecommendationViewModel
                            {
                                OnSelectSkill = new DelegateCommand((e) =>
                                {
                                    var command = commandRecommendation.Text.ToLower();
                                    InsightsHelper.TrackEvent("files-added-dropzone", TelemetryCategory.Usage, new Dictionary<string, string>() { ["FileTypes"] = joinedFileTypeIds, ["Command"] = command }, new Dictionary<string, double>() { ["Files"] = inputFilesToAdd.Count() });
                                    var dragArgs = (DragEventArgs)e;
                                    ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Populated;
                                    ViewModel.TryAddInputFiles(inputFilesToAdd);
                                    if (commandRecommendation.IsInterest)
                                    {
                                        ViewModel.OnSelectByCommandInterest.Execute(command);
                                    }
                                    else
                                    {
                                        ViewModel.OnSelectByCommandRecommendation.Execute(command);
                                    }
                                    dragArgs.Handled = true;
                                }),
                                Command = commandRecommendation.Text.ToLower(),
                                Text = MetaHelper.LongTitle(commandRecommendation.Text)
                            });
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Failures are reported with a "silent" tag and the file type ids; the user sees
                // no alert.
                ex.ToExceptionless().AddTags("silent").AddObject(fileTypeIds, "fileTypeIds").MarkAsCritical().Submit();
            }
        }

        private void OnDropLeave(object args)
        {
            ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Populated;
            ResetDropViewModel();
        }

        /// <summary>
        /// Resets the dragged count and extensions; DropRecommendations keeps its last contents.
        /// </summary>
        private void ResetDropViewModel()
        {
            ViewModel.DroppingFileCount = 0;
            ViewModel.DroppingFileExtensions = null;
        }

        /// <summary>
        /// Triggers recommendations update from the recommendation service.
        /// </summary>
        private async Task SetRecommendationsAsync()
        {
            // The cache key is the ids joined in FileTypeIds order; the same key as last time
            // returns early. No files clears the key.
            var fileTypeIds = ViewModel.InputFiles.FileTypeIds().ToList();
            if (!fileTypeIds.Any())
            {
                _recommendationsFileTypesIds = null;
                return;
            }
            var recommendationsFileTypeIds = string.Join(";", fileTypeIds);
            if (_recommendationsFileTypesIds != null && recommendationsFileTypeIds == _recommendationsFileTypesIds)
                return;
            // The old count and list are cleared before the request, so stale recommendations
            // disappear while it runs.
            ViewModel.FileSkillsCount = 0;
            ViewModel.Recommendations = new ObservableCollection<UIRecommendationViewModel>();
            _recommendationsFileTypesIds = recommendationsFileTypeIds;
            try
            {
                var query = new CommandRecommendationsService.CommandRecommendationsQuery(CoreUtils.ClientKey!.Value, 3, 2, fileTypeIds, "en");
                var recommendations = await _recommendationsService.GetCommandRecommendations(query);
                lock (_recommendationsLock)
                {
                    ViewModel.Recommendations = new ObservableCollection<UIRecommendationViewModel>();
                    foreach (var kvp in recommendations.Commands)
                    {
                        foreach (var commandRecommendation in kvp.Value)
                        {
                            ViewModel.Recommendations.Add(new UIRecommendationViewModel
                            {
                                OnSelectSkill = commandRecommendation.IsInterest ? ViewModel.OnSelectByCommandInterest : ViewModel.OnSelectByCommandRecommendation,
                                Command = commandRecommendation.Text.ToLower(),
                                Text = MetaHelper.LongTitle(commandRecommendation.Text)
                            });
                        }
                    }
                }
                // The total count is set only after a successful request.
                ViewModel.FileSkillsCount = recommendations.TotalCount;
            }
            catch (Exception ex)
            {
                // Cleared so the same file types ask again next time.
                _recommendationsFileTypesIds = null;
                ex.ToExceptionless().AddObject(fileTypeIds, "fileTypeIds").MarkAsCritical().Submit();
            }
        }

        /// <summary>
        /// Opens a context menu at the clicked element with four sources: computer, clipboard, URL
        /// and path.
        /// </summary>
        private void OnSelectFilesAll(object p)
        {
            var element = p as FrameworkElement;
            var contextMenu = new ContextMenu();
            var menuItemFromComputer = new System.Windows.Controls.MenuItem() { Header = "From Computer" };
            menuItemFromComputer.Click += OnSelectFilesFromComputer;
            contextMenu.Items.Add(menuItemFromComputer);
            var menuItemFromClipboard = new System.Windows.Controls.MenuItem() { Header = "From Clipboard" };
            menuItemFromClipboard.Click += async (_, __) => await OnPasteFiles(new PasteFilesEventArgs(false));
            contextMenu.Items.Add(menuItemFromClipboard);
            var menuItemFromUrl = new System.Windows.Controls.MenuItem() { Header = "From URL" };
            menuItemFromUrl.Click += OnSelectFilesByUrl;
            contextMenu.Items.Add(menuItemFromUrl);
            var menuItemFromPath = new System.Windows.Controls.MenuItem() { Header = "From Path" };
            menuItemFromPath.Click += OnSelectFilesByPath;
            contextMenu.Items.Add(menuItemFromPath);
            contextMenu.PlacementTarget = element;
            contextMenu.IsOpen = true;
        }
        
        /// <summary>
        /// The same menu as OnSelectFilesAll without the computer entry.
        /// </summary>
        private void OnSelectFilesOther(object p)
        {
            var element = p as FrameworkElement;
            var contextMenu = new ContextMenu();
            var menuItemFromClipboard = new System.Windows.Controls.MenuItem() { Header = "From Clipboard" };
            menuItemFromClipboard.Click += async (_, __) => await OnPasteFiles(new PasteFilesEventArgs(false));
            contextMenu.Items.Add(menuItemFromClipboard);
            var menuItemFromUrl = new System.Windows.Controls.MenuItem() { Header = "From URL" };
            menuItemFromUrl.Click += OnSelectFilesByUrl;
            contextMenu.Items.Add(menuItemFromUrl);
            var menuItemFromPath = new System.Windows.Controls.MenuItem() { Header = "From Path" };
            menuItemFromPath.Click += OnSelectFilesByPath;
            contextMenu.Items.Add(menuItemFromPath);
            contextMenu.PlacementTarget = element;
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Starts in the last used directory, or in Documents when none is stored or it no longer
        /// exists. The directory of the first chosen file is saved for next time before the files
        /// are added.
        /// </summary>
        private async void OnSelectFilesFromComputer(object sender, RoutedEventArgs e)
        {
            var initialDirectory = Core.Properties.Settings.Default.LastDirectory;
            if (string.IsNullOrEmpty(initialDirectory) || !Directory.Exists(initialDirectory))
            {
                initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            var openFileDialog = new OpenFileDialog()
            {
                Multiselect = true,
                Filter = "All files (*.*)|*.*",
                InitialDirectory = initialDirectory,
            };
            var result = openFileDialog.ShowDialog();
            if (result.HasValue && result.Value && openFileDialog.FileNames.Any())
            {
                Core.Properties.Settings.Default.LastDirectory = new FileInfo(openFileDialog.FileNames.First()).DirectoryName;
                Core.Properties.Settings.Default.Save();
                await AddFiles(openFileDialog.FileNames, "files-added-from-computer");
            }
        }

        /// <summary>
        /// The modal URL dialog passes the paths it produces to AddFiles.
        /// </summary>
        private void OnSelectFilesByUrl(object sender, RoutedEventArgs e)
        {
            var controller = new UIUrlInputController(async files =>
            {
                await AddFiles(files, "files-added-by-url");
            });
            controller.GetWindow().ShowDialog();
        }

        /// <summary>
        /// The modal path dialog passes the paths it produces to AddFiles.
        /// </summary>
        private void OnSelectFilesByPath(object sender, RoutedEventArgs e)
        {
            var controller = new UIPathInputController(async files =>
            {
                await AddFiles(files, "files-added-by-path");
            });
            controller.GetWindow().ShowDialog();
        }

        /// <summary>
        /// Common path for user-chosen files: full processing, telemetry of types and count, adding
        /// them, and focus back on the search box.
        /// </summary>
        private async Task AddFiles(string[] paths, string eventName)
        {
            List<ViewModels.AddInputFile> inputFilesToAdd = await ProcessInputPathsBeforeAdd(paths, false);
            InsightsHelper.TrackEvent(eventName, TelemetryCategory.Usage, new Dictionary<string, string>() { ["FileTypes"] = string.Join(";", inputFilesToAdd.Select(a => a.FileTypeId)) }, new Dictionary<string, double>() { ["Files"] = inputFilesToAdd.Count() });
            ViewModel.TryAddInputFiles(inputFilesToAdd);
            SetFocusToSkillSearchBox();
        }

        /// <summary>
        /// Turns raw inputs into AddInputFile entries: splits off an optional tag, expands
        /// directories recursively, detects each file's type and, unless silent, sorts by file name
        /// and may ask about files without an extension.
        /// </summary>
        public async Task<List<ViewModels.AddInputFile>> ProcessInputPathsBeforeAdd(string[] paths, bool silent = false)
        {
            var newPaths = new List<(string file, string folder, string tag)>();
            foreach (var input in paths)
            {
                string path;
                string tag = null;
                // Splits at the first '|': "C:\a\b.txt|x|y" gives path "C:\a\b.txt" and tag "x|y".
                var pipeIx = input.IndexOf('|');
                if (pipeIx != -1)
                {
                    path = input.Substring(0, pipeIx);
                    tag = input.Substring(pipeIx + 1);
                }
                else
                {
                    path = input;
                }
                // Directories are expanded recursively. Paths that are neither a file nor a
                // directory are skipped silently. A folder that can't be read ends the listing
                // with a message; the files listed before it stay.
                if (Directory.Exists(path))
                    try
                    {
                        // Each file keeps a folder label of the directory name plus its relative
                        // subfolder: C:\in\sub\f.png from C:\in gives "in\" followed by "\sub",
                        // and a file directly in C:\in gives "in\". The tag of the directory
                        // applies to every file in it.
                        newPaths.AddRange(Directory.EnumerateFiles(path, "*.*", System.IO.SearchOption.AllDirectories).Select(e => (
                            file: e,
                            folder: new DirectoryInfo(path).Name + "\\" + Path.GetDirectoryName(e).Substring(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length),
                            tag
                        )));
                    }
                    catch (System.UnauthorizedAccessException ex)
                    {
                        MessageBoxService.Show(
                            new MessageBoxInfo()
                            {
                                IconBrushKey = null,
                                Title = "Unable to access path",
                                Content = $@"Valbera is unable to access a folder in ""{path}"".{Environment.NewLine}{Environment.NewLine}{ex.Message}",
                                Buttons = MessageBoxButtons.OK,
                            });
                    }
                else if (System.IO.File.Exists(path))
                    newPaths.Add((file: path, folder: null, tag));
            }

            var fileInputsToAdd = new List<AddInputFile>();
            // Every known file type is a candidate for detection.
            var fileTypes = FileTypes.List.Value.Values.ToList();
            // Silent processing for drag-over keeps the listing order; other callers sort by file
            // name through NaturalSorting.
            if (!silent)
                newPaths = NaturalSorting.Sort(newPaths, e => Path.GetFileName(e.file));
            foreach (var file in newPaths)
            {
                try
                {
                    // A file that cannot be accessed is reported and skipped while the others are
                    // processed; other exceptions propagate to the caller.
                    var fileInput = await CreateAddInputFileFromFilePath(file.file, file.folder, fileTypes, silent, file.tag);
                    fileInputsToAdd.Add(fileInput);
                }
                catch (System.UnauthorizedAccessException)
                {
                    MessageBoxService.Show(
                        new MessageBoxInfo()
                        {
                            IconBrushKey = null,
                            Title = "Unable to access path",
                            Content = $@"Valbera is unable to access the path ""{file.file}"".{Environment.NewLine}{Environment.NewLine}Ensure that the file is not used by another program and that you are allowed to access it.",
                            Buttons = MessageBoxButtons.OK,
                        });
                    continue;
                }
            }
            return fileInputsToAdd;
        }
        /// <summary>
        /// Detects the type from the file itself. A file without an extension but with a detected
        /// type is accepted silently or after a Yes; No makes it a generic file. Files with an
        /// extension take the detected type, and a file with no match becomes an unknown type.
        /// </summary>
        private async Task<AddInputFile> CreateAddInputFileFromFilePath(string filePath, string folder, List<FileType> fileTypes, bool silent = false, string tag = null)
        {
            bool fileExtensionAvailable = Path.HasExtension(filePath);
            var confidentFileType = await FileTypeDetector.GetBestMatch(new FileInfo(filePath), fileTypes);
            if (!fileExtensionAvailable && confidentFileType != null)
            {
                if (silent)
                {
                    return new AddInputFile(filePath, confidentFileType.Id, folder, tag);
                }
                return AlertHelpers.ShowYesNo($"The file \"{filePath}\" is missing an extension. It seems to be a \".{confidentFileType.Extension}\" file. Is that correct? Pressing \"No\" will treat it like a generic file.")
                    ? new AddInputFile(filePath, confidentFileType.Id, folder, tag)
                    : AddInputFile.ForUnknownFileType(filePath, folder, tag);
            }
            if (confidentFileType != null)
            {
                return new AddInputFile(filePath, confidentFileType.Id, folder, tag);
            }
            return AddInputFile.ForUnknownFileType(filePath, folder, tag);
        }

        /// <summary>
        /// Opens a context menu at the clicked element with the five automation targets.
        /// </summary>
        private void OnAutomate(object p)
        {
            var element = p as FrameworkElement;
            var contextMenu = new ContextMenu();
            var menuItemCreateShortcut = new System.Windows.Controls.MenuItem() { Header = "Desktop Shortcut" };
            menuItemCreateShortcut.Click += (_, __) => OnCreateShortcut();
            contextMenu.Items.Add(menuItemCreateShortcut);
            var menuItemCreateHotkey = new System.Windows.Controls.MenuItem() { Header = "Hotkey" };
            menuItemCreateHotkey.Click += (_, __) => OnCreateHotkey();
            contextMenu.Items.Add(menuItemCreateHotkey);
            var menuItemCreateTrigger = new System.Windows.Controls.MenuItem() { Header = "Trigger Folder" };
            menuItemCreateTrigger.Click += (_, __) => OnCreateTrigger();
            contextMenu.Items.Add(menuItemCreateTrigger);
            var menuItemCmdLineAlias = new System.Windows.Controls.MenuItem() { Header = "Command Line Alias" };
            menuItemCmdLineAlias.Click += (_, __) => OnCommandLineAlias();
            contextMenu.Items.Add(menuItemCmdLineAlias);
            var menuItemCmdLineScript = new System.Windows.Controls.MenuItem() { Header = "Command Line Script" };
            menuItemCmdLineScript.Click += (_, __) => OnCommandLineScript();
            contextMenu.Items.Add(menuItemCmdLineScript);
            contextMenu.PlacementTarget = element;
            contextMenu.IsOpen = true;
        }
        /// <summary>
        /// The extension filter is a single input extension of at most four characters ("html"
        /// gives ".html"); several extensions or a longer one ("xhtml") give "*".
        /// </summary>
        private void OnCreateShortcut()
        {
            string extension = "*";
            var extensions = ViewModel.InputFiles.Extensions();
            if (extensions.Length == 1 && extensions[0].Length <= 4)
            {
                extension = "." + extensions[0];
            }
            AlertHelpers.ShowCreateShortcut(ViewModel.SkillTitle, extension, ViewModel.OutputDirectory, result =>
            {
                if (result != null)
                {
                    // The shortcut stores the selected skill's parameters and the view model
                    // settings under the name, output directory and agent choice from the dialog;
                    // cancelling returns null and creates nothing.
                    ShortcutManager.CreateShortcut(result.Name, result.OutputDirectory, result.RunInAgent, _selectedSkillManifest.Parameters, ViewModel);
                    InsightsHelper.TrackEvent("recipe-created", TelemetryCategory.Usage, null, null);
                }
            });
        }
        /// <summary>
        /// Uses the same extension rule as OnCreateShortcut; the hotkey is created from the
        /// dialog's name, key, output directory and agent choice.
        /// </summary>
        private void OnCreateHotkey()
        {
            string extension = "*";
            var extensions = ViewModel.InputFiles.Extensions();
            if (extensions.Length == 1 && extensions[0].Length <= 4)
            {
                extension = "." + extensions[0];
            }
            AlertHelpers.ShowCreateHotkey(ViewModel.SkillTitle, extension, result =>
            {
                if (result != null)
                {
                    HotkeyManager.CreateHotkey(result.Name, result.Hotkey, result.OutputDirectory, result.RunInAgent, _selectedSkillManifest.Parameters, ViewModel);
                    InsightsHelper.TrackEvent("hotkey-created", TelemetryCategory.Usage, null, null);
                }
            });
        }
        /// <summary>
        /// Uses the same extension rule; the dialog starts with the Desktop as the parent folder
        /// for the trigger folder.
        /// </summary>
        private void OnCreateTrigger()
        {
            string extension = "*";
            var extensions = ViewModel.InputFiles.Extensions();
            if (extensions.Length == 1 && extensions[0].Length <= 4)
            {
                extension = "." + extensions[0];
            }
            AlertHelpers.ShowCreateTrigger(ViewModel.SkillTitle, extension, Environment.GetFolderPath(Environment.SpecialFolder.Desktop), result =>
            {
                if (result != null)
                {
                    TriggerManager.CreateTrigger(result.Name, result.ParentFolder, result.OutputDirectory, result.RunInAgent, _selectedSkillManifest.Parameters, ViewModel);
                    InsightsHelper.TrackEvent("trigger-folder-created", TelemetryCategory.Usage, null, null);
                }
            });
        }
        /// <summary>
        /// Shows the input extension of the first file and the output extension of the first output
        /// file of the last run, each "?" when missing. The dialog accepts only aliases that do not
        /// exist yet; confirming saves a recipe and registers the alias pointing to it.
        /// </summary>
        private void OnCommandLineAlias()
        {
            var inputFile = ViewModel.InputFiles.FirstOrDefault();
            var inputFileExtension = inputFile != null ? FileUtils.GetExtension((FileInfo)inputFile.ExtendedFileInfo) : "?";
            var outputFile = ViewModel.Jobs?.SelectMany(e => e.OutputFiles).FirstOrDefault();
            var outputFileExtension = outputFile != null ? FileUtils.GetExtension(outputFile.FileInfo) : "?";
            AlertHelpers.ShowCreateCommandLineAlias(ViewModel.SkillTitle, inputFileExtension, outputFileExtension, alias => !CliAliasManager.AliasExists(alias), result =>
            {
                if (result != null)
                {
                    var recipePath = RecipeManager.Save(_selectedSkillManifest.Parameters, ViewModel.OutputDirectory, ViewModel);
                    CliAliasManager.AddAlias(new CliAliasManager.CreateAliasParams { Alias = result.Name, RecipePath = recipePath });
                    InsightsHelper.TrackEvent("cli-alias-created", TelemetryCategory.Usage, null, null);
                }
            });
        }
        /// <summary>
        /// Builds a command line from the lowercased matched command and, when the skill has
        /// parameters, a "-p" list of Id:value pairs. Check, number and slider values stay unquoted
        /// (Id:5), others are quoted (Id:"abc"). Needs a selected skill, since it reads
        /// _selectedCommandMatch and _parameterControllers.
        /// </summary>
        private void OnCommandLineScript()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("valberacli -i <INPUT> -o <OUTPUT> -c \"" + _selectedCommandMatch.Match.ToLower() + "\"");
            if (_parameterControllers.Any())
            {
                sb.Append(" -p");
                foreach (var parameterController in _parameterControllers)
                {
                    sb.Append(" ");
                    sb.Append(parameterController.Parameter.Id);
                    sb.Append(":");
                    var doNotQuote = parameterController is CheckParameterController || parameterController is NumberParameterController || parameterController is SliderParameterController;
                    if (!doNotQuote)
                    {
                        sb.Append("\"");
                    }
                    sb.Append(parameterController.Parameter.ToString());
                    if (!doNotQuote)
                    {
                        sb.Append("\"");
                    }
                }
            }
            AlertHelpers.ShowCreateCommandLineScript(sb.ToString());
        }
        /// <summary>
        /// Enter takes the chosen item's text, KeyDown takes the first search result, and any other
        /// kind leaves an empty command. It builds the blueprint, removes files the skill cannot
        /// handle and selects the first alternative; if no files remain, the selection is cleared.
        /// </summary>
        private async void OnSearchComplete(object parameter)
        {
            var command = "";
            var fileTypeIds = ViewModel.InputFiles.FileTypeIds();
            try
            {
                ViewModel.ConvertFrom = GetConvertFromFileExtensions();
                ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Loading;
                var searchResult = (SearchResultInfo)parameter;
                if (searchResult.ResultKind == SearchResultKind.Enter)
                {
                    command = searchResult.GetSearchResultAs<UISearchItemViewModel>().DisplayString;
                }
                else if (searchResult.ResultKind == SearchResultKind.KeyDown)
                {
                    command = _searchResults.FirstOrDefault()?.DisplayString ?? "";
                }

                _blueprint = await _pluginManager.GetBlueprintAsync(Recipe.FromCommand(command), fileTypeIds, "en", RuntimeParameters.ForceCloud, true);
                if (_blueprint != null && _blueprint.Alternatives.Any())
                {
                    // Unhandled files are removed with a message before selection, so the skill is
                    // prepared only for files it can take.
                    _RemoveInputFilesNotMatchedByBlueprint();
                    if (!ViewModel.InputFiles.Any())
                    {
                        ClearSelectedSkill();
                        return;
                    }
                    var viewStateStored = ViewModel.ViewState;
                    try
                    {
                        ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Loading;
                        await SetSelectedSkillAsync().ConfigureAwait(false);
                    }
                    finally
                    {
                        ViewModel.ViewState = viewStateStored; 
                    }
                    // Selection telemetry runs on the thread pool and is not awaited.
                    _ = Task.Run(() => _telemetrySearchRecorder.TriggerSelectedSearchAsync(searchResult.SearchResult.ToString(), ViewModel.InputFiles.FileTypeIdsJoined()));
                }
                else throw new Exception("Empty blueprint.");
            }
            catch (Exception ex)
            {
                ClearSelectedSkill();
                AlertHelpers.ShowExceptionIfDebug(ex);
                AlertHelpers.ShowError($"Failed to generate blueprint. Please try again later.");
                ex.ToExceptionless().AddObject(command, "command").AddObject(fileTypeIds, "fileTypeIds").MarkAsCritical().Submit();
            }
            finally
            {
                // Populated is set in every case, also after the early return when no files
                // remain.
                ViewModel.ViewState = UIMainWindowViewModel.ViewStates.Populated;
            }
        }

        /// <summary>
        /// Clears the visible results at once unless StringUtils.StartsWith holds for the previous
        /// and the new text, then schedules the search through the debouncer with a 50 ms delay at
        /// idle priority.
        /// </summary>
        private void OnSearchRefresh(object obj)
        {
            var searchString = obj as string;
            _searchResults = new List<SearchResult>();
            if (!StringUtils.StartsWith(_searchString, searchString))
            {
                ViewModel.SearchResults = new ObservableCollection<UISearchItemViewModel>();
            }
            _debounceTimer.Debounce(50, async p =>
            {
                // The text is stored only when the debounced callback runs, so ThreadSearchRefresh
                // reads the latest text.
                _searchString = searchString;
                if (_cancellationTokenSource != null)
                {
                    // The previous search is cancelled if its source is not cancelled yet or the
                    // search is still running.
                    if (!_cancellationTokenSource.IsCancellationRequested || _isThreadRunning)
                    {
                        _cancellationTokenSource.Cancel();
                    }
                }
                _cancellationTokenSource = new CancellationTokenSource();
                try
                {
                    // Errors from the search, including cancellation of an older search, are
                    // swallowed here.
                    await ThreadSearchRefresh(_cancellationTokenSource);
                }
                catch (Exception) { }
            }, null, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Blank text empties the results. Otherwise it searches with the current file types in
        /// order, logs the query and result count, counts the search for the exit feedback check
        /// and shows the results.
        /// </summary>
        private async Task ThreadSearchRefresh(CancellationTokenSource ct)
        {
            try
            {
                _isThreadRunning = true;
                if (string.IsNullOrWhiteSpace(_searchString))
                {
                    ViewModel.SearchResults = new ObservableCollection<UISearchItemViewModel>();
                }
                else
                {
                    var fileTypesOrdered = ViewModel.InputFiles.FileTypeIds();
                    _searchResults = await _pluginManager.SearchEngine.GetSearchResults(_searchString, fileTypesOrdered, ct);

                    _telemetrySearchRecorder.LogAsync(_searchString, _searchResults.Count(), string.Join(";", fileTypesOrdered));

                    ViewModel.SearchesInSession++;
                    ViewModel.SearchResults = new ObservableCollection<UISearchItemViewModel>(_searchResults.Select(e => new UISearchItemViewModel
                    {
                        DisplayString = e.DisplayString,
                        HighlightString = e.HighlightString
                    }));
                }
            }
            catch (System.Threading.ThreadAbortException) { }
            finally
            {
                // Cleared in the finally block so a failed or cancelled search does not stay
                // marked as running.
                _isThreadRunning = false;
            }
        }
        /// <summary>
        /// Detaches the preview selection handler first. With no files it resets counts, categories
        /// and the skill and returns early without telemetry. Otherwise it shows the file list for
        /// more than one file, selects the first file and reattaches the handler. It then drops a
        /// skill that cannot handle every file, or else updates the file-info parameter and the
        /// preview for the new files.
        /// </summary>
        private async Task OnInputFilesOnCollectionChangedAsync()
        {
            ViewModel.ConvertFrom = GetConvertFromFileExtensions();
            View.PreviewFileListComboBox.SelectionChanged -= OnPreviewFileListSelectionChanged;
            if (!ViewModel.InputFiles.Any())
            {
                ViewModel.FileSkillsCount = 0;
                ViewModel.FileSkillCategories = new List<CategoryViewModel>();
                ClearSelectedSkill();
                return;
            }
            else
            {
                ViewModel.ShowFileListComboBoxInPreview = ViewModel.InputFiles.Count > 1;
                ViewModel.SelectedFileItem = ViewModel.InputFiles.First();
                View.PreviewFileListComboBox.SelectionChanged += OnPreviewFileListSelectionChanged;
                if (_selectedSkillManifest != null)
                {
                    if (_InputFilesNotMatchedByBlueprint().Any())
                    {
                        ClearSelectedSkill();
                    }
                    else
                    {
                        // The first parameter that carries file info gets the first input file,
                        // and its controller's model is synced.
                        var param = _selectedSkillManifest.Parameters.FirstOrDefault(p => p is ParameterWithFileInfo);
                        if (param is ParameterWithFileInfo parameterWithFileInfo)
                        {
                            if (ViewModel.InputFiles.Count > 0)
                            {
                                parameterWithFileInfo.SourceFileInfo = (FileInfo)ViewModel.InputFiles.First().ExtendedFileInfo;
                                _parameterControllers.FirstOrDefault(pc => pc?.Parameter.Id == parameterWithFileInfo.Id)?.SyncModel();
                            }
                        }
                        if (_previewController != null)
                        {
                            ViewModel.GeneratePreviewFailed = false;
                            try
                            {
                                await _previewController.SetCurrentFileInputAsync(GetSelectedFileInput(), GetParameterModel()).ConfigureAwait(false);
                            }
                            catch (TaskCanceledException) { } // This exception is thrown when cancellation was requrested through the CancellationToken - but not an error at all and can safely be ignored.
                            catch (Exception ex)
                            {
                                ex.ToExceptionless().AddTags("preview").Submit();
                                ViewModel.GeneratePreviewFailed = true;
                            }
                        }
                    }
                }
            }

            // Counts files per type id for telemetry: two files of type A and one of B give
            // {A:"2", B:"1"} and "A:2;B:1".
            var fileTypeCount = ViewModel.InputFiles.GroupBy(e=>e.FileTypeId).ToDictionary(k=>k.Key,v=>v.Count().ToString());
            InsightsHelper.TrackEvent("added-files", TelemetryCategory.Usage,fileTypeCount);
            Tracker.TrackEvent("added-files", "usage", string.Join(";", ViewModel.InputFiles.GroupBy(e=>e.FileTypeId).Select(e=>e.Key+":" + e.Count()).ToArray()));
        }

        /// <summary>
        /// Get the file types for the input files.
        /// </summary>
        private ObservableCollection<string> GetConvertFromFileExtensions()
        {
            // Up to three distinct file types give their extensions with a leading dot, sorted
            // ("jpg" and "png" give ".jpg", ".png"); more than three give "*", and no files give
            // an empty list.
            var fileTypes = ViewModel.InputFiles.Select(e => e.FileTypeId).Distinct().ToArray();
            if (fileTypes.Count() <= 3)
            {
                return new ObservableCollection<string>(fileTypes.Select(e => "." + FileTypes.GetExtension(e)).OrderBy(f => f));
            }
            else
            {
                return new ObservableCollection<string>() { "*" };
            }
        }

        /// <summary>
        /// Get InputFiles which are not known as per Skill Manifest.
        /// </summary>
        private List<UIFileItemViewModel> _InputFilesNotMatchedByBlueprint()
        {
            // Needs a non-null _blueprint; returns the files whose type the blueprint cannot
            // handle.
            return ViewModel.InputFiles.Where(e => !_blueprint.CanHandleFileType(e.FileTypeId)).ToList();
        }

        /// <summary>
        /// Remove InputFiles which are not known as per Skill Manifest and inform end-user.
        /// </summary>
        private void _RemoveInputFilesNotMatchedByBlueprint()
        {
            // Tells the user which files do not fit the blueprint's command and removes them in
            // one RemoveRange call.
            var inputFilesWithNoMatchingSkill = _InputFilesNotMatchedByBlueprint();
            if (inputFilesWithNoMatchingSkill.Any())
            {
                AlertHelpers.ShowBlueprintNotMatching(_blueprint.Command, inputFilesWithNoMatchingSkill);
                ViewModel.InputFiles.RemoveRange(inputFilesWithNoMatchingSkill);
            }
        }
    }
}
