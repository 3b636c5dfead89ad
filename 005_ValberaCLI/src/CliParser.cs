/*
 * Turns the command-line arguments into a CliArguments value that carries the recipe to run. Parse
 * declares the options and an update subcommand with System.CommandLine and parses once. Invoking
 * the result runs one handler: either the root handler captures the parse result, or the update
 * handler raises a flag. Syntax errors are thrown together as one ArgumentException, after the log
 * level has been applied globally. The recipe comes from a recipe file, else from a single
 * command, else it is empty, and -p values are then written into its first step.
 */
using Valbera.Core;
using System.CommandLine;
using System.CommandLine.Invocation;
using System.CommandLine.Builder;
using System.CommandLine.Parsing;
using System.Net.Sockets;
using System;
using System.Linq;
using System.Threading.Tasks;
using Valbera.CLI.Progress;

namespace Valbera.CLI
{
    public static class CliParser
    {
        /// <summary>
        /// The arguments to run, or null when nothing is to be run (help, update). A mistake in the command line
        /// throws an <see cref="ArgumentException"/> naming it.
        /// </summary>
        public static async Task<CliArguments> Parse(string[] args)
        {
            // AllowMultipleArgumentsPerToken lets one -i be followed by several paths, as in -i
            // a.jpg b.jpg, instead of repeating the flag.
            var input = new Option<string[]>(new[] { "-i", "--input" }, "Input files: paths, wildcards (*.jpg) or folders (ending with a separator)") { AllowMultipleArgumentsPerToken = true };
            var output = new Option<string>(new[] { "-o", "--output" }, "Output folder, or <Directory> for each input's own folder");
            var command = new Option<string>(new[] { "-c", "--command" }, "Command to run, e.g. \"convert to png\"");
            var parameters = new Option<string[]>(new[] { "-p", "--parameter" }, "Parameter values of the command as Id:value") { AllowMultipleArgumentsPerToken = true };
            var recipe = new Option<string>("--recipe", "Recipe file to run");
            // The default factory makes an omitted --loglevel read as Normal; -cloud below
            // likewise defaults to Disallowed.
            var logLevel = new Option<LogLevel>("--loglevel", () => LogLevel.Normal, "Normal, Verbose, Quiet or Headless (results as XML)");
            var cloud = new Option<CloudPolicy>("-cloud", () => CloudPolicy.Disallowed, "Skills on the secure server: Allowed, Disallowed or Forced");
            var recursive = new Option<bool>(new[] { "-r", "--recursive" }, "Takes input files from subfolders too");
            var hideProgress = new Option<bool>("--hide-progress", "Shows no progress bars");
            var blueprintUrl = new Option<string>("--blueprint-url", "URL of the blueprint service");

            var root = new RootCommand("Runs a Valbera command or recipe on files.")
            {
                input, output, command, parameters, recipe, logLevel, cloud, recursive, hideProgress, blueprintUrl
            };
            // Both locals are written only by the handlers during InvokeAsync. parsed stays null
            // when the update subcommand or the library's help output runs instead of the root
            // handler, and that is how Parse knows to return null.
            ParseResult parsed = null;
            var updating = false;
            root.Handler = CommandHandler.Create<ParseResult>(e => parsed = e);
            root.AddCommand(new Command("update", "Downloads and installs the latest version.") { Handler = CommandHandler.Create(() => updating = true) });

            // UseDefaults adds the library's standard help, version and error middleware, so
            // InvokeAsync may print help without calling either handler.
            var parseResult = new CommandLineBuilder(root).UseDefaults().Build().Parse(args);
            // Set before a mistake is thrown, so that a headless caller gets it as <Error/> too.
            if (parseResult.FindResultFor(logLevel)?.ErrorMessage == null)
                AlertHelpers.DefaultLogLevel = parseResult.ValueForOption(logLevel);
            // All parse errors are joined one per line, so two unknown tokens give a two-line
            // message.
            if (parseResult.Errors.Any())
                throw new ArgumentException(string.Join(Environment.NewLine, parseResult.Errors.Select(e => e.Message)));
            // Runs whichever handler matches: the root handler stores the result, and the update
            // command sets updating.
            await parseResult.InvokeAsync();
            if (updating)
                await Update();
            if (parsed == null)
                return null;

            // Options not given read as "".
            string Text(Option<string> option) => parsed.ValueForOption(option) is string text && text.Length > 0 ? text : null;
            var recipePath = Text(recipe);
            var commandText = Text(command);
            // --recipe takes precedence over --command when both are given.
            var runRecipe = recipePath != null ? Recipe.Load(recipePath) : commandText != null ? Recipe.FromCommand(commandText) : new Recipe();
            // Only recipes built here, from a command or empty, get the default output path
            // template and next-available-filename conflict handling; a loaded recipe file keeps
            // its own settings.
            if (recipePath == null)
            {
                runRecipe.OutputPathTemplate = Core.Properties.Resources.DefaultPathTemplate;
                runRecipe.OutputFileNameConflictStrategy = OutputFileNameConflictStrategies.UseNextAvailableFilename;
            }
            // -o overrides the directory in both cases; without it the recipe's own value stays.
            runRecipe.OutputDirectory = Text(output) ?? runRecipe.OutputDirectory;
            foreach (var parameter in parsed.ValueForOption(parameters) ?? new string[0])
            {
                // Splits at the first colon, so values may contain colons: "Quality:a:b" gives Id
                // "Quality" and value "a:b". separator < 1 rejects both a missing colon (-1) and
                // an empty Id (0).
                var separator = parameter.IndexOf(':');
                if (separator < 1 || !runRecipe.Sequence.Any())
                    throw new ArgumentException($"'{parameter}' is not a parameter value as Id:value of a command.");
                // Every value goes to the first step of the sequence; a later entry with the same
                // Id overwrites an earlier one.
                runRecipe.Sequence[0].Parameters[parameter.Substring(0, separator)] = parameter.Substring(separator + 1);
            }
            return new CliArguments
            {
                InputPaths = parsed.ValueForOption(input) ?? new string[0],
                InputRecursive = parsed.ValueForOption(recursive),
                Recipe = runRecipe,
                LogLevel = parsed.ValueForOption(logLevel),
                CloudPolicy = parsed.ValueForOption(cloud),
                HideProgressBars = parsed.ValueForOption(hideProgress),
                BlueprintUrl = Text(blueprintUrl)
            };
        }

        /// <summary>
        /// Asks the updater for the newest version and installs it only when it is strictly newer
        /// than the running one.
        /// </summary>
        private static async Task Update()
        {
            var (_, newVersion) = await ApplicationUpdater.ShouldUpdateAsync();
            // A null result or version is taken to mean the update server could not be reached.
            if (newVersion?.Version == null)
            {
                Console.WriteLine("The update check failed: the update server can't be reached.");
                return;
            }
            // Written as a negated greater-than, so equal versions also count as up to date.
            if (!(newVersion.Version > CoreUtils.GetApplicationVersion()))
            {
                Console.WriteLine("Valbera is up to date.");
                return;
            }
            Console.WriteLine($"Downloading Valbera {newVersion.Version}...");
            string filePath;
            // The manager clears its bars when disposed and draws nothing until a bar has run 500
            // ms, so a quick download leaves no bar behind before Install runs.
            using (var manager = new ProgressBarManager(true, false, 500))
                filePath = await ApplicationUpdater.Download(newVersion, manager.Spawn("Downloading...").AsProgress<int>());
            ApplicationUpdater.Install(filePath);
        }
    }

    public enum LogLevel
    {
        Normal,
        Verbose,
        Quiet,
        Headless
    }

    public enum CloudPolicy
    {
        Allowed,
        Disallowed,
        Forced
    }
}
