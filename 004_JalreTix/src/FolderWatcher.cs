/*
 * Watches the folders listed in %APPDATA%\Valbera\folders.xml and turns files dropped into them
 * into jobs. FolderWatcher rebuilds one FolderWatch per valid entry whenever that file changes;
 * each FolderWatch gathers new file paths, skips hidden, system, temporary and lock-marked ones,
 * and after a second of quiet sends the batch with the folder's recipe to the scheduler or to the
 * client.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using IOPath = System.IO.Path;

namespace JalreTix
{
    public class FolderWatcher : IDisposable
    {
        private readonly Scheduler _scheduler;
        private readonly FileMonitor _configMonitor;
        private FolderWatch[] _folders;

        private string ConfigPath => IOPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valbera", "folders.xml");

        public FolderWatcher(Scheduler scheduler)
        {
            _scheduler = scheduler;

            // FileMonitor calls Refresh on its own event threads, so Refresh can run alongside
            // Init; the lock in Refresh keeps rebuilds one at a time.
            _configMonitor = new FileMonitor(ConfigPath, Refresh);
        }
        public void Init()
        {
            Refresh();
        }

        private void Refresh()
        {
            lock (this)
            {
                // Old watches are disposed before the file is read, so a missing or malformed file
                // leaves no folder watched.
                _Dispose();

                var configs = FolderConfig.ReadXml(ConfigPath);

                _folders = configs.Select(e => new FolderWatch(_scheduler, e)).ToArray();
            }
        }

        private void _Dispose()
        {
            if (_folders != null && _folders.Any())
            {
                foreach (var folder in _folders)
                    folder.Dispose();
            }
        }

        public void Dispose()
        {
            _Dispose();
        }
    }

    public class FolderConfig
    {
        /// <summary>
        /// Any read or parse error, including a RunInAgent value other than true or false, yields
        /// an empty array rather than an exception.
        /// </summary>
        public static FolderConfig[] ReadXml(string path)
        {
            if (!File.Exists(path))
                return new FolderConfig[0];

            try
            {
                return XElement.Load(path).Elements("Folder").Select(e => new FolderConfig
                {
                    Name = e.Attribute("Name")?.Value,
                    Path = e.Attribute("Path")?.Value,
                    Recipe = e.Attribute("Recipe")?.Value,
                    RunInAgent = bool.Parse(e.Attribute("RunInAgent")?.Value ?? "true")
                }).Where(e => Directory.Exists(e.Path) && File.Exists(e.Recipe)).ToArray();
            }
            catch (Exception) { }
            return new FolderConfig[0];
        }

        public string Name { get; set; }
        public string Path { get; set; }
        public string Recipe { get; set; }
        public bool RunInAgent { get; set; }
    }

    public class FolderWatch : IDisposable
    {
        private readonly Scheduler _scheduler;
        private readonly FolderConfig _config;
        private readonly FileSystemWatcher _watcher;
        private readonly Debouncer _debouncer;

        public FolderWatch(Scheduler scheduler, FolderConfig config)
        {
            _debouncer = new Debouncer(TimeSpan.FromSeconds(1));
            _scheduler = scheduler;
            _config = config;
            _watcher = new FileSystemWatcher(_config.Path)
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName,
                IncludeSubdirectories = true
            };
            _watcher.Created += async (s, e) => await OnCreated(s, e);

            // Set after the initializer, so only entries created directly in the folder raise
            // events; a new subfolder is still expanded to its files in OnCreated.
            _watcher.IncludeSubdirectories = false;
            _watcher.EnableRaisingEvents = true;
            // Every *.lock file under the folder, at any depth, is deleted when the watch starts;
            // an error ends the sweep silently.
            CleanUpLockFiles();
        }

        void CleanUpLockFiles()
        {
            try
            {
                var lockFiles = Directory.GetFiles(_config.Path, "*.lock", SearchOption.AllDirectories);
                foreach (var lockFile in lockFiles)
                {
                    File.Delete(lockFile);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Paths gathered since the last batch; Created events add to it from several threads,
        /// hence the lock.
        /// </summary>
        private List<string> _paths = new List<string>();
        private readonly object _pathsLock = new object();

        private async Task OnCreated(object sender, FileSystemEventArgs e)
        {
            string[] allpaths;
            try
            {
                // A created folder stands for every file beneath it.
                allpaths = (Directory.Exists(e.FullPath) ? Directory.GetFiles(e.FullPath, "*", SearchOption.AllDirectories) : new[] { e.FullPath });
            }
            catch (Exception)
            {
                // The folder was removed or renamed before it could be listed.
                return;
            }
            foreach (var path in allpaths)
            {
                // A missing, system, temporary, hidden or unreadable file is skipped; the rest of
                // the event still goes on.
                if (!File.Exists(path))
                    continue;
                try
                {
                    FileAttributes attributes = File.GetAttributes(path);
                    if (attributes.HasFlag(FileAttributes.System) || attributes.HasFlag(FileAttributes.Temporary) || attributes.HasFlag(FileAttributes.Hidden))
                        continue;
                }
                catch (Exception)
                {
                    continue;
                }


                // Filter on lock files
                if (path.EndsWith(".lock"))
                    continue;
                // A file with a matching marker, e.g. a.png with a.png.lock, is skipped once and
                // its marker removed, so a later event for the same name is accepted.
                var lockFile = path + ".lock";
                if (File.Exists(lockFile))
                {
                    try
                    {
                        File.Delete(lockFile);
                    }
                    catch (Exception) { }
                    continue;
                }

                lock (_pathsLock)
                {
                    _paths.Add(path);
                }
            }

            // Every event restarts the one-second wait, so files arriving together go out as one
            // batch.
            await _debouncer.Debounce(() =>
            {
                lock (_pathsLock)
                {
                    // The lock keeps paths added during the handoff out of a batch that is being
                    // cleared; an event whose files were all skipped sends no job.
                    if (_paths.Count == 0)
                        return;
                    // Distinct drops a path reported twice in one batch; the client call below
                    // gets the list as it is.
                    if (_config.RunInAgent)
                    {
                        _scheduler.EnqueueMessage(new AgentMessage()
                        {
                            RecipePath = _config.Recipe,
                            FileInputPaths = new List<string>(_paths.Distinct())
                        });
                    }
                    else
                    {
                        Utils.StartClient(_paths, _config.Recipe);
                    }
                    // A new list rather than Clear, so the list already handed to
                    // Utils.StartClient stays as it was.
                    _paths = new List<string>();
                }
            });
        }

        public void Dispose()
        {
            _watcher.Dispose();
        }
    }
}
