/*
 * Entry point. It sets up error reporting, culture and plugin loading, then parses the arguments.
 * Unless nothing is to be run, it hands them to the controller, whose result becomes the exit
 * code. Any exception from parsing or running is reported, shown and turned into exit code 1. Exit
 * saves settings, ends the reporting session and deletes the temporary directory, which Init also
 * clears at start.
 */
using Valbera.Core.Properties;
using Valbera.Core;
using Valbera.Core.Plugins;
using Valbera.Integration;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Exceptionless;

namespace Valbera.CLI
{
    public static class ExitCode
    {
        public static readonly int Ok = 0;
        public static readonly int Failed = 1;
    }

    public class Program
    {
        static async Task<int> Main(string[] args)
        {
            Init();
            int exitCode = ExitCode.Ok;
            try
            {
                // Stored in a field so that LogUnhandledException and the catch block can show
                // errors with the chosen log level; it stays null if parsing throws.
                _arguments = await CliParser.Parse(args);
                if (_arguments != null)
                {
                    var controller = new CliController(_arguments);
                    exitCode = await controller.Run();
                }
            }
            catch (Exception ex)
            {
                ex.ToExceptionless().AddObject(_arguments).Submit();
                AlertHelpers.ShowException(ex, _arguments);
                exitCode = ExitCode.Failed;
            }

            Exit();
            return exitCode;
        }

        private static void Exit()
        {
            Settings.Default.Save();
			ExceptionlessClient.Default.SubmitSessionEnd();
            InsightsHelper.Close();

            ClearTempFiles();
        }

        private static CliArguments _arguments;

        private static void Init()
        {
            ExceptionlessHelper.SetupExceptionHandling(LogUnhandledException, CoreUtils.GetClientName());

            // Raises the per-host connection limit so that many concurrent requests to one server
            // are not queued.
            ServicePointManager.DefaultConnectionLimit = 200;
            // A fixed en-us culture keeps number and date formatting independent of the machine's
            // locale.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-us");
            // Lets assemblies of plugin packages be resolved when the runtime cannot find them on
            // its own.
            AppDomain.CurrentDomain.AssemblyResolve += NugetPackagePluginLoader.PluginResolveEventHandler;

            ClearTempFiles();
        }
        private static void LogUnhandledException(Exception exception, string source)
        {
            // Errors raised while showing the error are swallowed, so the handler itself never
            // throws.
            try 
            {
                AlertHelpers.ShowException(exception, _arguments);
            } 
            catch (Exception)
            {
            }
        }


        private static void ClearTempFiles()
        {
            try 
            {
                // Recursive delete; a missing directory or a locked file raises an exception,
                // which is ignored.
                Directory.Delete(IntegrationUtils.GetTempDirectoryPath(), true);
            } 
            catch (Exception)
            {
            }
        }
    }
}
