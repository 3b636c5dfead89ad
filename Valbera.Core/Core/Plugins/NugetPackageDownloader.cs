using System.IO;
using System.Net;
using System.Threading.Tasks;
using Valbera.Integration;

namespace Valbera.Core.Plugins
{
    /// <summary>
    /// Downloads skill packages (.nupkg) from the skills service into the plugins folder, reporting progress to subscribers.
    /// </summary>
    public static class NugetPackageDownloader
    {
        private static event DownloadProgressChangedEventHandler DownloadProgressChanged;

        public static string PluginsDirectoryPath => Path.Combine(IntegrationUtils.GetTempDirectoryPath(), "plugins");

        public static void SubscribeDownloadProgressChanged(DownloadProgressChangedEventHandler handler)
        {
            DownloadProgressChanged += handler;
        }

        public static void UnsubscribeDownloadProgressChanged(DownloadProgressChangedEventHandler handler)
        {
            DownloadProgressChanged -= handler;
        }

        /// <summary>
        /// Downloads the package from <paramref name="url"/> (by default the service's <c>packages/&lt;id&gt;.&lt;version&gt;.nupkg</c>)
        /// and returns its local path.
        /// </summary>
        public static async Task<string> DownloadAsync(string url, string packageId, string version)
        {
            var fileName = $"{packageId}.{version}.nupkg";
            var path = Path.Combine(PluginsDirectoryPath, fileName);
            Directory.CreateDirectory(PluginsDirectoryPath);
            using (var client = new WebClient())
            {
                client.DownloadProgressChanged += (sender, args) => DownloadProgressChanged?.Invoke(sender, args);
                await client.DownloadFileTaskAsync(url ?? ServiceClient.GetUrl("packages/" + fileName), path + ".part").ConfigureAwait(false);
            }
            File.Delete(path);
            File.Move(path + ".part", path);
            return path;
        }
    }
}
