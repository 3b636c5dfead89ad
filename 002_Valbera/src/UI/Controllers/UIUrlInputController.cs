/*
 * Downloads files from a URL the user enters and passes the paths of the downloaded files to a
 * callback supplied by the caller. One CancellationTokenSource serves the whole window: both the
 * Cancel button and closing the window cancel it, and its token goes to UrlInputHandler.Handle.
 * Handle reports progress into the view model. After the download, any failures are summarized in
 * one warning, the window closes, and the successful file paths go to the callback. Submit is
 * enabled only while Url has non-whitespace text, and it is turned off during a download.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CroplandWpf.MVVM;
using Exceptionless;
using Valbera.Core;
using Valbera.Integration.Utils;
using Valbera.UI.ViewModels;
using Valbera.UI.Views;

namespace Valbera.UI.Controllers
{
    public class UIUrlInputController : IWindowController
    {
        private readonly Func<string[], Task> _onFileDownloaded;
        /// <summary>
        /// A cancelled source stays cancelled. Any download started afterwards in the same window
        /// receives a token that is already cancelled.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;
        private UIUrlInputWindow View { get; }

        public Window GetWindow()
        {
            return View;
        }

        private UIUrlInputViewModel ViewModel { get; }

        public UIUrlInputController(Func<string[], Task> onFileDownloaded)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _onFileDownloaded = onFileDownloaded;

            ViewModel = new UIUrlInputViewModel
            {
                OnSubmitUrl = new AsyncDelegateCommand(OnSubmitUrl),
                OnCancel = new DelegateCommand((e) => _cancellationTokenSource.Cancel())
            };
            View = new UIUrlInputWindow
            {
                DataContext = ViewModel
            };
            // Closing the window cancels a download that is still running.
            View.Closing += (sender, e) => {
                _cancellationTokenSource.Cancel();
            };

            ViewModel.PropertyChanged += (sender, e) => {
                if (e.PropertyName == "Url")
                {
                    // A Url of only spaces counts as empty and keeps submit disabled.
                    ViewModel.CanSubmit = !StringUtils.IsNullOrWhiteSpace(ViewModel.Url);
                }
            };
        }

        private async Task OnSubmitUrl(object a)
        {
            ViewModel.Downloading = true;
            ViewModel.CanSubmit = false;

            try
            {
                var progress = new Progress<double>();
                // Progress<T> raises ProgressChanged on the context it was created on, here the
                // one this command runs on. That is why the view model can be updated directly.
                progress.ProgressChanged += (sender, value) => { ViewModel.Progress = value; };
                var reports = await UrlInputHandler.Handle(ViewModel.Url, progress, _cancellationTokenSource.Token);

                // The form is re-enabled as soon as the handler returns, before any alert is
                // shown.
                ViewModel.Downloading = false;
                ViewModel.CanSubmit = true;

                // An empty report list means nothing was attempted. The window stays open so the
                // user can retry.
                if (!reports.Any())
                {
                    AlertHelpers.ShowError("Failed to download any files. Please try again.");
                    return;
                }

                // deal with failures, if any
                if (reports.Any(f => !f.Success))
                {
                    var failedCount = reports.Count(f => !f.Success);
                    var firstFailure = reports.Where(f => !f.Success).Select(f => f.Url).First();
                    
                    // For example, three failures show the first URL followed by "and 2 more
                    // files". Two failures show "and one more file".
                    switch (failedCount)
                    {
                        case 1:
                            AlertHelpers.ShowWarning($"Failed to download '{firstFailure}'.");
                            break;
                        case 2:
                            AlertHelpers.ShowWarning($"Failed to download '{firstFailure}' and one more file.");
                            break;
                        default:
                            AlertHelpers.ShowWarning($"Failed to download '{firstFailure}' and {failedCount-1} more files.");
                            break;
                    }
                }

                // close window before dealing with successes
                // could take a while to process a lot of files
                View.Close();

                // When every download failed, the callback still runs, with an empty array.
                var successFiles = reports.Where(e => e.Success).Select(e => e.FilePath).ToArray();
                await _onFileDownloaded(successFiles);
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.RequestCanceled)
            {
                View.Close();
            }
            // any other errors are problems in our code, 
            // not the user errors (ex: invalid URL) handled above
            catch (Exception ex)
            {
                // Any other exception re-enables the form, shows a generic error, and is reported
                // to Exceptionless.
                ViewModel.Downloading = false;
                ViewModel.CanSubmit = true;
                AlertHelpers.ShowError("Failed to download any files. Please try again.");
                ex.ToExceptionless().Submit();
            }
        }
    }
}
