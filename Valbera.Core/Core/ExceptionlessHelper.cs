using System;
using System.Threading.Tasks;
using Exceptionless;

namespace Valbera.Core
{
    public static class ExceptionlessHelper
    {
        /// <summary>
        /// Reports every unhandled exception (tagged with the program's name) and hands it to
        /// <paramref name="onUnhandledException"/> with where it came from.
        /// </summary>
        public static void SetupExceptionHandling(Action<Exception, string> onUnhandledException, string clientName)
        {
            ExceptionlessClient.Default.DefaultTags.Add(clientName);
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                var ex = args.ExceptionObject as Exception ?? new Exception(args.ExceptionObject?.ToString());
                ex.ToExceptionless().MarkAsCritical().Submit();
                onUnhandledException(ex, "AppDomain.UnhandledException");
            };
            TaskScheduler.UnobservedTaskException += (sender, args) =>
            {
                args.Exception.ToExceptionless().Submit();
                args.SetObserved();
                onUnhandledException(args.Exception, "TaskScheduler.UnobservedTaskException");
            };
        }
    }
}
