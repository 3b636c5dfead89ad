/*
 * Shows Windows toast notifications when a recipe starts, finishes or fails, and handles clicks on
 * their "Show in Folder" button. The constructor subscribes to toast activation: when the action
 * argument is ShowInFolder, it opens Explorer with the path argument selected. Each toast first
 * clears the app's notification history, and any error while building or showing it is swallowed.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalreTix
{
    public class ToasterManager
    {
        public ToasterManager()
        {
            ToastNotificationManagerCompat.OnActivated += toastArgs =>
            {
                // Obtain the arguments from the notification
                var args = ToastArguments.Parse(toastArgs.Argument);
                // The path argument is the one the file-list overload attaches to the button,
                // namely the first listed file.
                if (args != null && args.Contains("action") && args.Get("action") == "ShowInFolder")
                {
                    Utils.OpenFolderWithFileSelected(args.Get("path"));
                }
            };
        }

        public void StartedToaster(string recipeName, List<string> inputPaths)
        {
            DisplayToast($"Recipe '{recipeName}' Started", inputPaths);
        }

        public void FinishedToaster(string recipeName, List<CliJobResult> jobResults)
        {
            // Flattens the output files of all job results into one list, in job order, so the
            // toast can show the first file and a count of the rest.
            var allPaths = jobResults
                .SelectMany(e => e.OutputFiles)
                .ToList();
            var header = $"Recipe '{recipeName}' Finished";
            DisplayToast(header, allPaths);
        }

        public void FailedToaster(string recipeName, string message)
        {
            var header = $"Recipe '{recipeName}' Failed";
            // Uses the text overload; a null or empty message gives a toast with the header only.
            DisplayToast(header, message);
        }

        private void DisplayToast(string header, string text = null)
        {
            try
            {
                ToastNotificationManagerCompat.History.Clear();
                var builder = new ToastContentBuilder()
                    .AddText(header);
                if (!string.IsNullOrEmpty(text))
                {
                    builder.AddText(text);
                }

                builder.Show();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void DisplayToast(string header, List<string> files)
        {
            try
            {
                ToastNotificationManagerCompat.History.Clear();
                // Construct the toast content
                var builder = new ToastContentBuilder()
                    .AddText(header);
                // Math.Min(1, …) caps the loop at one pass, so only the first path is shown.
                for (int i = 0; i < Math.Min(1, files.Count); i++)
                {
                    builder.AddText(files[i]);
                }

                // Counts the files not shown. For example, 4 files show the first path plus "+3
                // Files"; with 1 file this is 0 and with none it is -1, so no extra line appears.
                var additional = files.Count - 1;
                if (additional > 0)
                {
                    builder.AddText($"+{additional} Files");
                }

                // The button is added only when there is a file to select, and it carries the
                // first file's path.
                if (files.Count > 0)
                {
                    builder.AddButton(new ToastButton()
                        .SetContent("Show in Folder")
                        .AddArgument("action", "ShowInFolder")
                        .AddArgument("path", files.First())
                        .SetBackgroundActivation());
                }

                // And show it!
                builder.Show();
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
