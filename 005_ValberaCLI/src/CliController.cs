/*
 * Runs one command-line job from parsed arguments to finished output. Run checks activation,
 * updates and plan limits, then collects inputs through GetFileInputs, which guesses each file's
 * type and retries IO failures via MatchFileTypesWithRetry. It then asks the plugin manager for a
 * blueprint for the recipe, downloads the chosen skill and builds a ParameterModel from the
 * command options, the input files, the skill defaults and the recipe parameters. Once parameters,
 * output settings and plan limits pass their checks, a Solution and the RunModel from GetRunModel
 * go to CliRunner, which must be validated, then prepared, then run, in that order. Most failures
 * are logged or shown through AlertHelpers and end the run with ExitCode.Failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Exceptionless;
using Valbera.Analytics;
using Valbera.CLI.Progress;
using Valbera.Core;
using Valbera.Core.Meta;
using Valbera.Core.PathTemplates;
using Valbera.Core.Plugins;
using Valbera.Core.Plugins.Manifests;
using Valbera.Core.Plugins.Manifests.Commands;
using Valbera.Core.Plugins.Manifests.Parameters;
using Valbera.Integration;
using Valbera.Integration.Exceptions;
using Valbera.Integration.Meta;
using Valbera.Integration.Meta.FileTypeDetector;
using Valbera.Integration.Utils;
using Polly;

namespace Valbera.CLI
{
    public class CliController
    {
        private readonly CliArguments _arguments;
        /// <summary>
        /// Built once in the constructor and used only to request the blueprint for the recipe and
        /// the detected file types.
        /// </summary>
        private readonly AbstractPluginManager _pluginManager;

        public CliController(CliArguments arguments)
        {
            // Sends every log message through AlertHelpers together with the arguments, so log
            // output reaches the user before any other step runs.
            LoggerContext.Instance.Value.LogMessageReceived += (sender, args) => { AlertHelpers.ShowLogMessage(arguments, args.LogMessage); };

            _arguments = arguments;
            // The error callback ignores its string argument and passes only the exception on to
            // AlertHelpers, along with the stored arguments.
            _pluginManager = new CloudPluginManager(
                (s, exception) => { AlertHelpers.ShowException(exception, _arguments); },
                arguments.BlueprintUrl
            );
        }

        /// <summary>
        /// Returns an exit code and leaves at the first failed check, so the order of the checks
        /// below decides which error the user sees.
        /// </summary>
        public async Task<int> Run()
        {
            Logger.Info($"Valbera {CoreUtils.GetApplicationVersion()}");
            Logger.Debug(CoreUtils.GetUserAgent());

            // Activate...
            await ActivationHelper.VerifyRegistrationAsync(await ActivationHelper.GetOrRequestActivationId());
            // Update...
            if (_arguments.LogLevel != LogLevel.Headless)
            {
                // The update check runs only outside Headless mode.
                var (shouldUpdate, newVersion) = await ApplicationUpdater.ShouldUpdateAsync();
                try
                {
                    if (shouldUpdate)
                    {
                        using var manager = new ProgressBarManager(true, _arguments.HideProgressBars, 500);
                        if (newVersion.Version != null)
                        {
                            Logger.Info($"Valbera {newVersion.Version} is available.");
                            var downloadProgressBar = manager.Spawn("Downloading...");
                            var filePath = await ApplicationUpdater.Download(newVersion, downloadProgressBar.AsProgress<int>());
                            Logger.Info("Please complete installation and then try again.");
                            ApplicationUpdater.Install(filePath);
                        }

                        // Once an update is due, the run ends with Ok and the requested recipe is
                        // not processed, even when no version was offered and nothing was
                        // downloaded.
                        return ExitCode.Ok;
                    }

                    // When no update is due but a newer version is known, the run only warns and
                    // goes on.
                    if (newVersion != null)
                    {
                        var localVersion = CoreUtils.GetApplicationVersion();
                        if (newVersion.Version > localVersion)
                            Logger.Warning($"Valbera {newVersion.Version} is available. Use command 'update' to update.");
                    }
                }
                catch (Exception ex)
                {
                    ex.ToExceptionless().Submit();
                    Logger.Error("Failed to update Valbera. Please try again.");
                    return ExitCode.Failed;
                }
            }

            // The Warn conflict strategy is turned down before any input is read.
            if (_arguments.Recipe.OutputFileNameConflictStrategy == OutputFileNameConflictStrategies.Warn)
            {
                Logger.Error("Output conflict strategy 'Warn' is not supported.");
                return ExitCode.Failed;
            }

            if (!SettingsHelper.Activation.CurrentProduct.AllowCli)
            {
                InsightsHelper.TrackEvent("showing-not-allowed-cli");
                Logger.Error("This application isn't included in your current plan. Please upgrade to a plan with this feature.");
                return ExitCode.Failed;
            }

            var fileInputs = await GetFileInputs();
            // Content paths are resolved for all inputs here and used later by the check for files
            // that do not exist.
            var filePaths = await Task.WhenAll(fileInputs.Select(e => e.GetContentPathAsync()));
            if (_arguments.Recipe?.Sequence == null || !_arguments.Recipe.Sequence.Any())
            {
                Logger.Error("Empty recipe.");
                return ExitCode.Failed;
            }

            if (!fileInputs.Any())
            {
                Logger.Error("No input file(s) specified.");
                return ExitCode.Failed;
            }

            // For example, a recipe named "Convert" gives "Convert"; an unnamed recipe with one
            // step "compress" gives "compress"; an unnamed recipe with several steps gives
            // "Recipe".
            var command = !string.IsNullOrEmpty(_arguments.Recipe.Name) ? _arguments.Recipe.Name :
                _arguments.Recipe.Sequence.Count() == 1 ? _arguments.Recipe.Sequence[0].Command :
                "Recipe";

            // The ids are distinct and sorted, so inputs typed pdf, docx, pdf give ["docx",
            // "pdf"], and the same set of types always yields the same request.
            var fileTypeIds = GetFileTypeIds(fileInputs);
            var blueprint = await _pluginManager.GetBlueprintAsync(
                _arguments.Recipe,
                fileTypeIds,
                "en",
                _arguments.CloudPolicy == CloudPolicy.Forced,
                true);
            // Only the first alternative of the blueprint is used; an empty list is reported as a
            // critical error.
            var alt = blueprint.Alternatives.FirstOrDefault();
            if (alt == null)
            {
                new Exception("Empty blueprint.").ToExceptionless().AddObject(_arguments).MarkAsCritical().Submit();
                Logger.Error("Failed to generate blueprint for recipe.");
                return ExitCode.Failed;
            }

            var (skillId, commandMatch) = (alt.FullId, alt.CommandMatch);

            var manifest = blueprint.GetSkill(skillId);
            // Steps are paired by position and Zip stops at the shorter list, so extra recipe
            // steps are ignored; recipe parameters overwrite the step's defaults.
            if (manifest is SequenceSkillManifest sequenceSkill)
                sequenceSkill.SequenceSteps.Zip(_arguments.Recipe.Sequence, (sequenceStep, recipeStep) => (sequenceStep, recipeStep))
                    .ForEach(e =>
                    {
                        e.sequenceStep.ParameterDefaults.AddOrUpdate(e.recipeStep.Parameters);
                    });
            else
                Logger.Debug(manifest.FullId);

            var skillVerb = (commandMatch?.Match).Verb();

            AbstractSkill skill;
            // Declared outside the try so the finally can unsubscribe it; it is still null if the
            // progress bar could not be spawned, hence the null check.
            DownloadProgressChangedEventHandler progressHandler = null;
            try
            {
                // The progress bar manager is disposed when the try block ends, after the skill
                // download has finished.
                using var manager = new ProgressBarManager(true, _arguments.HideProgressBars, 2000);
                var progressBar = manager.Spawn("Downloading Skill");
                progressHandler = (obj, args) => { progressBar.Report(args.ProgressPercentage); };
                NugetPackageDownloader.SubscribeDownloadProgressChanged(progressHandler);
                skill = await manifest.GetSkillAsync();
            }
            catch (ArgumentException e)
            {
                AlertHelpers.ShowException(e, _arguments);
                return ExitCode.Failed;
            }
            finally
            {
                if (progressHandler != null)
                    NugetPackageDownloader.UnsubscribeDownloadProgressChanged(progressHandler);
            }

            // The file types are joined with ';', e.g. "docx;pdf", and the file count is sent as a
            // measure.
            InsightsHelper.TrackEvent("run-started", default(TelemetryCategory), new Dictionary<string, string>
            {
                ["Command"] = commandMatch?.Match,
                ["FileTypes"] = string.Join(";", fileTypeIds)
            }, new Dictionary<string, double>
            {
                ["Files"] = fileInputs.Count()
            });

            Tracker.TrackEvent("run-started", "usage");

            // Check if inputs are valid.
            var nonExistingFile = filePaths.FirstOrDefault(e => !File.Exists(e));
            // Existence is checked only after the skill download, on the paths resolved before the
            // blueprint request.
            if (nonExistingFile != null)
            {
                Logger.Error($"Can't find '{nonExistingFile}'. File might have been moved or renamed?");
                InsightsHelper.TrackEvent("run-failed-cant-find-file");
                return ExitCode.Failed;
            }

            var filesNotMatchedByBlueprint = fileInputs.Where(e => !blueprint.CanHandleFileType(e.FileTypeId)).ToList();
            // Unmatched files fail the run, as a command line can't ask whether to run without them.
            if (filesNotMatchedByBlueprint.Any())
            {
                var fileCount = filesNotMatchedByBlueprint.Count();
                InsightsHelper.TrackEvent("run-failed-files-not-matched-by-blueprint");
                var filePathOfFirstNonMatchingFile = await filesNotMatchedByBlueprint.First().GetContentPathAsync();
                // With three unmatched files this prints "... for 'a.xyz' and 2 other files.";
                // with two it prints "and 1 other file." and with one it adds nothing.
                Logger.Error($"Can't find a matching '{commandMatch?.Match}' skill for '{filePathOfFirstNonMatchingFile}'" +
                             (fileCount > 1 ? $" and {fileCount - 1} other file{(fileCount > 2 ? "s" : "")}." : ""));
                return ExitCode.Failed;
            }

            if (_arguments.Recipe.OutputDirectory.IsNullOrEmpty())
            {
                Logger.Error("You have to specify an output directory.");
                InsightsHelper.TrackEvent("run-failed-missing-output-directory");
                return ExitCode.Failed;
            }

            // The output directory token, compared case-insensitively, is accepted in place of an
            // existing directory and also skips the writability check below.
            if (!Directory.Exists(_arguments.Recipe.OutputDirectory) && !_arguments.Recipe.OutputDirectory.Equals(PathTemplateParserConstants.OutputDirectoryToken, StringComparison.InvariantCultureIgnoreCase))
            {
                Logger.Error($"'{_arguments.Recipe.OutputDirectory}' is not a valid output directory.");
                InsightsHelper.TrackEvent("run-failed-invalid-output-directory");
                return ExitCode.Failed;
            }

            if (!_arguments.Recipe.OutputDirectory.Equals(PathTemplateParserConstants.OutputDirectoryToken, StringComparison.InvariantCultureIgnoreCase)
                && !FileUtils.IsDirectoryWritable(_arguments.Recipe.OutputDirectory))
            {
                Logger.Error($"You don't have permissions to write to the selected directory '{_arguments.Recipe.OutputDirectory}'.");
                InsightsHelper.TrackEvent("run-failed-no-access-to-output-directory");
                return ExitCode.Failed;
            }

            if (_arguments.Recipe.OutputPathTemplate.IsNullOrEmpty())
            {
                Logger.Error("'You have to specify a path template.");
                InsightsHelper.TrackEvent("run-missing-path-template");
                return ExitCode.Failed;
            }

            // Starts the model with the command match options and the InputFiles entry.
            var parameterModel = GetParameterModel(null, fileInputs, commandMatch);

            // Skill defaults are written first; for a single-step recipe its parameters then
            // overwrite them, while multi-step recipes pass their parameters through the
            // sequence-step defaults set earlier.
            await skill.PrepareDefaults(parameterModel);

            if (_arguments.Recipe.Sequence.Count() == 1)
                parameterModel.Dictionary.AddOrUpdate(_arguments.Recipe.Sequence[0].Parameters);

            // Each manifest parameter reloads its value from the model before visibility and
            // validation.
            manifest.Parameters.ForEach(e =>
            {
                e.Reset(parameterModel);
            });

            // Values are written to a clone so that checking visibility and validity leaves
            // parameterModel unchanged until the checks pass.
            var clonedModel = parameterModel.Clone();
            manifest.Parameters.ForEach(e => e.WriteValues(clonedModel));
            var visibleParameters = GetVisibleParameters(manifest.Parameters, clonedModel);
            // Only visible parameters are validated, so a hidden parameter with a bad value does
            // not fail the run.
            var parameterErrors = visibleParameters.SelectMany(e => e.Validate()).ToList();
            if (parameterErrors.Any())
            {
                Logger.Error(string.Join(Environment.NewLine, parameterErrors.Select(e => e.ErrorText).ToArray()));
                InsightsHelper.TrackEvent("run-failed-validation");
                return ExitCode.Failed;
            }

            var pathTemplateParser = new PathTemplateParser();
            // Besides being non-empty, the template must be accepted by the parser before anything
            // is written to the real model.
            if (_arguments.Recipe.OutputPathTemplate.IsNullOrEmpty() || !pathTemplateParser.Validate(_arguments.Recipe.OutputPathTemplate))
            {
                Logger.Error($"'{_arguments.Recipe.OutputPathTemplate}' is not a valid path template.");
                InsightsHelper.TrackEvent("run-invalid-path-template");
                return ExitCode.Failed;
            }

            // Only visible parameters, or ones whose id the model already holds, write their
            // values into the model used for the run.
            manifest.Parameters
                .Where(e => visibleParameters.Contains(e) || parameterModel.Dictionary.ContainsKey(e.Id))
                .ForEach(e => e.WriteValues(parameterModel));

            // Check skill/file configuration...
            var cardinality = manifest.Cardinality(parameterModel);
            if (cardinality.IsAtLeastTwoToOne && fileInputs.Count() < 2)
            {
                Logger.Error("This skill requires 2 or more files.");
                InsightsHelper.TrackEvent("run-failed-skill-requires-two-or-more-files");
                return ExitCode.Failed;
            }

            // Check if user through batch error.
            if (!cardinality.IsAtLeastTwoToOne && !cardinality.IsAtLeastXToOne && fileInputs.Count() > 1 && !SettingsHelper.Activation.CurrentProduct.AllowBatchProcessing)
            {
                InsightsHelper.TrackEvent("showing-not-allowed-to-convert-more-than-one");
                Logger.Error($"You need to purchase a paid plan to {skillVerb.ToLower()} more than one file in a batch.");
                return ExitCode.Failed;
            }

            if (manifest.GetIsCloudSkill() && _arguments.CloudPolicy == CloudPolicy.Disallowed)
            {
                Logger.Error("This skill can only be executed on our secure server. Use option \"-cloud Allowed\" too proceed.");
                return ExitCode.Failed;
            }

            var solution = new Solution(fileInputs, blueprint, skillId, parameterModel);
            var runner = new CliRunner(
                SettingsHelper.Activation.ActivationId,
                CoreUtils.GetClientName(),
                GetRunModel(command, skill),
                solution,
                parameterModel,
                _arguments);

            try
            {
                // Configuration errors and exceptions from validation both end the run before any
                // credits are used in Prepare.
                var configurationErrors = runner.Validate(parameterModel);
                if (configurationErrors != null && configurationErrors.Any())
                {
                    Logger.Error(string.Join(Environment.NewLine, configurationErrors.Select(e => e.ErrorText).ToArray()));
                    return ExitCode.Failed;
                }
            }
            catch (Exception e)
            {
                AlertHelpers.ShowException(e, _arguments);
                return ExitCode.Failed;
            }

            try
            {
                using var manager = new ProgressBarManager(true, _arguments.HideProgressBars, 500);
                var processProgressBar = manager.Spawn("Unpacking Skill");
                // Credit-related exceptions from Prepare are turned into plan messages; any other
                // exception is submitted with the step name "Prepare".
                await runner.Prepare(processProgressBar.AsProgress<int>());
            }
            catch (UnlimitedSkillJobCreditLimitException)
            {
                InsightsHelper.TrackEvent("showing-unlimited-skill-job-credit-limit");
                Logger.Error("This skill requires a paid plan.");
                return ExitCode.Failed;
            }
            catch (NotEnoughCreditsException e)
            {
                InsightsHelper.TrackEvent("showing-not-enough-credits", properties: new Dictionary<string, string>
                {
                    {"CreditsRequired", e.CreditsRequired.ToString()},
                    {"CreditBalance", e.CreditsBalance.ToString()}
                });
                Logger.Error("Not enough credits.");
                return ExitCode.Failed;
            }
            catch (Exception e)
            {
                e.ToExceptionless().AddObject(new {Name = nameof(CliController), Method = nameof(Run), Step = "Prepare"}).Submit();
                AlertHelpers.ShowException(e, _arguments);
                return ExitCode.Failed;
            }

            try
            {
                using (var manager = new ProgressBarManager(false, _arguments.HideProgressBars, 0))
                {
                    // In Headless mode the serialized results go to standard output after all jobs
                    // finish, while the progress manager is still open.
                    await runner.Run(manager,solution.Jobs.Count());
                    if (_arguments.LogLevel == LogLevel.Headless)
                        Console.WriteLine(CliJobResultSerializer.Serialize(runner.Results));
                }

                InsightsHelper.TrackEvent("run-ended");
            }
            catch (Exception e)
            {
                e.ToExceptionless().AddObject(new {Name = nameof(CliController), Method = nameof(Run), Step = "Run"}).Submit();
                AlertHelpers.ShowException(e, _arguments);
                return ExitCode.Failed;
            }

            return ExitCode.Ok;
        }

        private RunModel GetRunModel(string command, AbstractSkill skill)
        {
            // A custom path template from the skill takes the place of the recipe's template.
            var outputPathTemplate = skill.CustomPathTemplate() ?? _arguments.Recipe.OutputPathTemplate;

            var pathTemplateParser = new PathTemplateParser();
            return new RunModel
            {
                CommandText = command,
                OutputDirectory = _arguments.Recipe.OutputDirectory,
                OutputFileNameConflictStrategy = _arguments.Recipe.OutputFileNameConflictStrategy,
                PathTemplate = pathTemplateParser.Parse(outputPathTemplate)
            };
        }

        private async Task<FileInput[]> GetFileInputs()
        {
            var fileTypes = FileTypes.List.Value.Values.ToList();

            return await Task.WhenAll(
                // Filter out duplicates, if filepath and relative directory contains the same
                _arguments.InputPaths.SelectMany(pattern =>
                {
                    var root = Path.GetDirectoryName(pattern);
                    if (string.IsNullOrEmpty(root))
                        root = ".";
                    // An empty directory part, as in "*.pdf", means the current directory.
                    root = Path.GetFullPath(root);
                    var directory = root;
                    var filter = Path.GetFileName(pattern);
                    if (string.IsNullOrEmpty(filter) || filter == ".")
                    {
                        filter = "*";
                        // A pattern that names only a directory, such as "dir\" or "dir/", leaves the filter
                        // empty, so every file is taken and the relative-directory root moves one
                        // level up, which keeps the directory's own name in the relative path.
                        root = Path.GetFullPath(Path.Combine(root, ".."));
                    }

                    return new DirectoryInfo(directory)
                        .EnumerateFiles(filter, _arguments.InputRecursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                        .Select(e => (file: e, folder: e.DirectoryName?.Substring(root.Length).TrimStart('/', '\\')));
                })
                .GroupBy(e => e.file.FullName)
                .Select(e => e.First())
                .Select(async tuple =>
                {
                    var filePath = tuple.file.FullName;
                    if (Path.HasExtension(filePath))
                    {
                        var extension = filePath.GetExtension();
                        var fileTypesForExtension = fileTypes.Where(ft => ft.Extension.Equals(extension)).ToList();
                        // With zero or one known type for the extension, the extension itself
                        // becomes the file type id without reading the file; two or more
                        // candidates are told apart by content, highest score first.
                        if (fileTypesForExtension.Count() < 2)
                            return new FileInput(filePath, extension, tuple.folder);
                        var matches = await MatchFileTypesWithRetry(new FileInfo(filePath), fileTypesForExtension);
                        var bestMatch = matches.OrderByDescending(res => res.Match.Score).First();
                        return new FileInput(filePath, bestMatch.FileType.Id, tuple.folder);
                    }
                    else
                    {
                        // Files without an extension are matched against all types and only full
                        // definition matches count; an id is set only when exactly one type
                        // matches.
                        var matches = (await MatchFileTypesWithRetry(new FileInfo(filePath), fileTypes))
                            .Where(res => res.Match.DefinitionMatchPercentage == 100).OrderByDescending(res => res.Match.Score).ToList();
                        if (matches.Count() == 1)
                        {
                            var bestMatch = matches.First();
                            return new FileInput(filePath, bestMatch.FileType.Id, tuple.folder);
                        }
                        else
                        {
                            // Zero matches or several full matches leave the file type id as an
                            // empty string.
                            return new FileInput(filePath, string.Empty, tuple.folder);
                        }
                    }
                }).ToList());
        }

        /// <summary>
        /// Retries only on IOException, up to five times with a fixed two-second wait, so there are
        /// at most six attempts; the last IOException, or any other exception, is passed on to the
        /// caller.
        /// </summary>
        internal static Task<List<FileTypeDetector.FileTypeMatch>> MatchFileTypesWithRetry(FileInfo fileInfo, List<FileType> fileTypes)
        {
            return Policy
                .Handle<IOException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(2))
                .ExecuteAsync(async () => await FileTypeDetector.MatchFileTypes(fileInfo, fileTypes));
        }

        /// <summary>
        /// Empty file type ids take part like any other id and sort first.
        /// </summary>
        private string[] GetFileTypeIds(FileInput[] inputFiles) => inputFiles.Select(e => e.FileTypeId).Distinct().OrderBy(f => f).ToArray();

        /// <summary>
        /// A null parameters dictionary is replaced by a new one. Options from the command match
        /// overwrite entries with the same key, and InputFiles is set last, so it always holds the
        /// file inputs.
        /// </summary>
        private ParameterModel GetParameterModel(Dictionary<string, object> parameters, FileInput[] fileInputs, CommandMatch commandMatch)
        {
            parameters = parameters ?? new Dictionary<string, object>();
            ((Dictionary<string, object>) commandMatch?.Options ?? new Dictionary<string, object>()).ForEach(e => parameters[e.Key] = e.Value);
            parameters["InputFiles"] = fileInputs;
            return new ParameterModel(parameters);
        }

        private List<IParameter> GetVisibleParameters(List<IParameter> parameters, ParameterModel model)
        {
            // The evaluator is built only when at least one parameter has a ShowIf expression, and
            // then only once for all of them.
            var lazyEvaluator = new Lazy<ExpressionEvaluator>(() => new ExpressionEvaluator(model));

            bool IsVisible(IParameter parameter)
            {
                // An expression that throws hides its parameter rather than failing the run; the
                // exception is passed to ShowExceptionIfDebug.
                try
                {
                    return lazyEvaluator.Value.Eval<bool>(parameter.ShowIfExpression);
                }
                catch (Exception ex)
                {
                    AlertHelpers.ShowExceptionIfDebug(ex, _arguments);
                    return false;
                }
            }

            // A parameter with an empty or null ShowIf expression is always visible.
            return parameters.Where(e => string.IsNullOrEmpty(e.ShowIfExpression) || IsVisible(e)).ToList();
        }
    }
}
