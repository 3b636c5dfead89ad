/*
 * Splits the text on white space and downloads the URLs one at a time, each with its own
 * WebClient. One Report is added per URL, in input order, before its download starts. Progress
 * runs from 0 to 100 across all URLs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Valbera.Integration;

namespace Valbera
{
    /// <summary>
    /// Downloads the URLs the user typed (one or more, separated by white space) into the temp
    /// folder. A cancelled download throws a WebException with status RequestCanceled.
    /// </summary>
    public static class UrlInputHandler
    {
        /// <summary>
        /// A Report with Success false has a null FilePath: either the URL was malformed or the
        /// download failed.
        /// </summary>
        public class Report
        {
            public string Url { get; set; }
            public string FilePath { get; set; }
            public bool Success { get; set; }
        }

        public static async Task<List<Report>> Handle(string text, IProgress<double> progress, CancellationToken token)
        {
            // A null separator array splits on any white space; empty pieces are dropped, so null
            // or blank text gives an empty list.
            var urls = (text ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var reports = new List<Report>();
            for (int i = 0; i < urls.Length; i++)
            {
                var report = new Report { Url = urls[i] };
                reports.Add(report);
                // The token registration is disposed with the client, so a cancellation only
                // reaches the download in flight.
                using (var client = new WebClient())
                using (token.Register(client.CancelAsync))
                {
                    // A copy is needed because the closure would otherwise see the for loop's
                    // variable after it moves on.
                    var done = i;
                    // Each URL gets an equal share; with 4 URLs and the second (done = 1) at 50%,
                    // progress is (100 + 50) / 4 = 37.5.
                    client.DownloadProgressChanged += (s, e) => progress?.Report((done * 100.0 + e.ProgressPercentage) / urls.Length);
                    // Other web errors and malformed URLs leave the report unsuccessful and move
                    // on; a cancelled download's WebException escapes and ends the whole call.
                    try
                    {
                        var uri = new Uri(urls[i]);
                        // Takes the unescaped last path segment, so "/img/a%20b.png" gives "a
                        // b.png".
                        var name = Path.GetFileName(Uri.UnescapeDataString(uri.AbsolutePath));
                        if (string.IsNullOrWhiteSpace(name))
                            name = "download";
                        // The extension is passed without its leading dot.
                        var path = IntegrationUtils.GetNamedTempFilePath(Path.GetFileNameWithoutExtension(name), Path.GetExtension(name).TrimStart('.'));
                        await client.DownloadFileTaskAsync(uri, path);
                        report.FilePath = path;
                        report.Success = true;
                    }
                    catch (WebException ex) when (ex.Status != WebExceptionStatus.RequestCanceled)
                    {
                    }
                    catch (UriFormatException)
                    {
                    }
                }
            }
            // Only reached when no cancellation escaped.
            progress?.Report(100);
            return reports;
        }
    }
}
