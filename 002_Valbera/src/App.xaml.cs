/*
 * Runs the program's start-up in OnStartup and its clean-up in OnExit. Start-up sets up error
 * reporting, connection limits and culture, then parses the command line. Files meant for the
 * background agent are handed off and the process exits, and a second instance exits unless
 * allowed. Otherwise temp files are cleared, activation is verified, and the main window is shown
 * and initialised, optionally followed by a skill run. Any failure is reported, shown and ends the
 * process with exit code 1.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using Exceptionless;
using Valbera.Core;
using Valbera.Core.Plugins;
using Valbera.Core.Ratings;
using Valbera.Core.Recommendations;
using Valbera.Integration;
using Valbera.UI;
using Valbera.UI.Controllers;

namespace Valbera
{
    /// <summary>
    /// Starts the program: process set-up as the CLI does it, the command line, a single instance
    /// unless allowed, the licence check, then the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held in a field so the named mutex stays open and owned for the life of the process;
        /// later instances detect it by name.
        /// </summary>
        private Mutex _instanceMutex;

        /// <summary>
        /// As async void, the method returns to WPF at the first await; later failures still reach
        /// the catch below.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ExceptionlessHelper.SetupExceptionHandling(LogUnhandledException, CoreUtils.GetClientName());
            // Raises the number of concurrent HTTP connections allowed per host.
            ServicePointManager.DefaultConnectionLimit = 200;
            // Fixes formatting and parsing on the UI thread to en-US whatever the user's regional
            // settings; only this thread is changed.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-us");
            AppDomain.CurrentDomain.AssemblyResolve += NugetPackagePluginLoader.PluginResolveEventHandler;
            // Many handlers are async void, so their exceptions arrive here.
            DispatcherUnhandledException += (sender, args) =>
            {
                // Marking it handled keeps the application running after the error is shown.
                args.Handled = true;
                LogUnhandledException(args.Exception, nameof(DispatcherUnhandledException));
            };
            try
            {
                var runtimeParameters = StartupArguments.Parse(ApplicationUtils.GetStartupArguments(e));
                // Started from a shortcut made with "run in the background": the agent runs it.
                if (runtimeParameters.RunInAgent && runtimeParameters.Files.Any())
                {
                    StartupArguments.SendToAgent(runtimeParameters);
                    ApplicationUtils.SetupAgent();
                    Shutdown();
                    return;
                }
                // isFirstInstance is false when another process already created a mutex with this
                // name.
                _instanceMutex = new Mutex(true, "ValberaMutex", out var isFirstInstance);
                if (!isFirstInstance && !runtimeParameters.AllowMultipleInstance)
                {
                    Shutdown();
                    return;
                }
                // Runs only after the instance check, so an instance that quits does not delete
                // files of the running one.
                ClearTempFiles();

                // The activation id is fetched or requested first, then verified; if either call
                // throws, the catch below ends start-up.
                await ActivationHelper.VerifyRegistrationAsync(await ActivationHelper.GetOrRequestActivationId());

                var controller = new UIMainWindowController(
                    new CloudPluginManager((s, exception) => AlertHelpers.ShowException(exception), runtimeParameters.BlueprintUrl),
                    new CommandRecommendationsService(),
                    new SkillRatingsService());
                // The window is shown before InitAsync so it is visible while initialisation runs.
                MainWindow = controller.GetWindow();
                MainWindow.Show();
                await controller.InitAsync(runtimeParameters);
                // Runs only when asked to and when initialisation left a selected skill.
                if (runtimeParameters.Run && controller.ViewModel.SelectedSkillFullId != null)
                {
                    await controller.Run(null);
                }
                ApplicationUtils.SetupAgent();
                ApplicationUtils.StoreShellActions();
            }
            catch (Exception ex)
            {
                ex.ToExceptionless().Submit();
                AlertHelpers.ShowException(ex, "Valbera could not start.");
                // Exit code 1 marks a failed start.
                Shutdown(1);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Saves settings changed during the session.
            Core.Properties.Settings.Default.Save();
            ExceptionlessClient.Default.SubmitSessionEnd();
            InsightsHelper.Close();
            ClearTempFiles();
            base.OnExit(e);
        }

        private static void LogUnhandledException(Exception exception, string source)
        {
            // Errors while showing the alert are swallowed so the handler itself never throws.
            try
            {
                AlertHelpers.ShowException(exception);
            }
            catch (Exception)
            {
            }
        }

        private static void ClearTempFiles()
        {
            try
            {
                // Recursive delete; a missing directory or files still in use make it throw, and
                // that is ignored. It runs at both start and exit.
                Directory.Delete(IntegrationUtils.GetTempDirectoryPath(), true);
            }
            catch (Exception)
            {
            }
        }
    }
}
