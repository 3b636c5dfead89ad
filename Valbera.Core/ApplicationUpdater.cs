using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using Exceptionless;
using Valbera.Core;
using Valbera.Core.AutoUpdate;
using Valbera.Core.Extensions;
using Valbera.Core.Properties;

namespace Valbera
{
    /// <summary>
    /// Updates from the server's latest.xml (<c>&lt;Latest Version="1.2.3.4" Url="…"/&gt;</c>, Url absolute or relative
    /// to the server).
    /// </summary>
    public static class ApplicationUpdater
    {
        public static string UriLatestXmlOnServer => Settings.Default.ServerUrl.WithTrailingSlash() + "latest.xml";

        /// <summary>Store packages are updated by the Store.</summary>
        public static bool IsAutoUpdateEnabled => !StoreHelper.IsWindowsStore;

        /// <summary>The newer version is to be installed at the next start.</summary>
        public static bool IsNeedInstallNewVersion
        {
            get => Settings.Default.IsNeedInstallNewVersion;
            set
            {
                Settings.Default.IsNeedInstallNewVersion = value;
                Settings.Default.Save();
            }
        }

        public static Version GetInstalledVersion()
        {
            return CoreUtils.GetApplicationVersion();
        }

        /// <summary>The server's latest version; its Version is null when the server can't be asked (the failure is logged).</summary>
        public static async Task<LatestVersion> GetLatestAvailableVersionOnServer(string uriLatestXml)
        {
            try
            {
                using var client = new WebClient();
                var latest = XElement.Parse(await client.DownloadStringTaskAsync(uriLatestXml));
                var url = (string)latest.Attribute("Url");
                return new LatestVersion
                {
                    Version = Version.Parse((string)latest.Attribute("Version")),
                    Url = url == null ? null : new Uri(new Uri(uriLatestXml), url).ToString()
                };
            }
            catch (Exception ex)
            {
                Logger.Debug($"Can't read '{uriLatestXml}': {ex.Message}");
                ExceptionlessClient.Default.CreateLog($"Failed to read '{uriLatestXml}'. '{ex.Message}'.", Exceptionless.Logging.LogLevel.Warn).Submit();
                return new LatestVersion();
            }
        }

        public static EnmMajorPartUpdated GetMajorPartUpdated(Version available, Version installed)
        {
            if (available == null || installed == null || available <= installed)
                return EnmMajorPartUpdated.None;
            if (available.Major != installed.Major)
                return EnmMajorPartUpdated.A;
            if (available.Minor != installed.Minor)
                return EnmMajorPartUpdated.B;
            return available.Build != installed.Build ? EnmMajorPartUpdated.C : EnmMajorPartUpdated.D;
        }

        /// <summary>
        /// Whether an update is required (a newer major or minor version), and the server's latest version (null
        /// when the server can't be asked).
        /// </summary>
        public static async Task<(bool, LatestVersion)> ShouldUpdateAsync()
        {
            if (!IsAutoUpdateEnabled)
                return (false, null);
            var latest = await GetLatestAvailableVersionOnServer(UriLatestXmlOnServer);
            if (latest.Version == null)
                return (false, null);
            var part = GetMajorPartUpdated(latest.Version, GetInstalledVersion());
            return (part == EnmMajorPartUpdated.A || part == EnmMajorPartUpdated.B, latest);
        }

        /// <summary>
        /// Downloads the version's installer and returns its path; not into the program's temporary folder, which
        /// is cleared when the program ends.
        /// </summary>
        public static async Task<string> Download(LatestVersion version, IProgress<int> progress)
        {
            var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ValberaUpdate")).FullName;
            var filePath = Path.Combine(directory, Path.GetFileName(new Uri(version.Url).LocalPath));
            using var client = new WebClient();
            client.DownloadProgressChanged += (sender, args) => progress?.Report(args.ProgressPercentage);
            await client.DownloadFileTaskAsync(version.Url, filePath);
            progress?.Report(100);
            return filePath;
        }

        /// <summary>
        /// Installs the newer version the user put off at the last exit (<see cref="IsNeedInstallNewVersion"/>),
        /// showing the download on <paramref name="downloadProgress"/>. True when the program must end for the installer.
        /// </summary>
        public static async Task<bool> StartUpActionsAsync(IProgress<double> downloadProgress)
        {
            if (!IsNeedInstallNewVersion || !IsAutoUpdateEnabled)
                return false;
            var latest = await GetLatestAvailableVersionOnServer(UriLatestXmlOnServer);
            if (latest.Version == null)
                return false;
            if (GetMajorPartUpdated(latest.Version, GetInstalledVersion()) == EnmMajorPartUpdated.None)
            {
                IsNeedInstallNewVersion = false;
                return false;
            }
            try
            {
                await DownloadAndStartUpdate(downloadProgress, latest);
                IsNeedInstallNewVersion = false;
                return true;
            }
            catch (Exception ex)
            {
                ex.ToExceptionless().Submit();
                Logger.Error("Failed to update Valbera: " + ex.Message);
                return false;
            }
        }

        /// <summary>Downloads the version, reporting percent done, and starts its installer.</summary>
        public static async Task DownloadAndStartUpdate(IProgress<double> downloadProgress, LatestVersion version)
        {
            Install(await Download(version, new Progress<int>(percent => downloadProgress?.Report(percent))));
        }

        /// <summary>Starts the downloaded installer.</summary>
        public static void Install(string filePath)
        {
            Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
        }
    }
}
