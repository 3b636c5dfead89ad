/*
 * Registers the global hotkeys listed in %APPDATA%\Valbera\hotkeys.xml and turns a press into a
 * job. HotkeyWatcher re-reads the file whenever it changes and rebuilds one HotkeyWatch per entry;
 * a press copies the selection of the foreground window with Ctrl+C and sends the copied file
 * list, with that hotkey's recipe, to the scheduler or to the client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using IOPath = System.IO.Path;
using Clipboard = System.Windows.Forms.Clipboard;

namespace JalreTix
{
    public class HotkeyWatcher : IDisposable
    {
        private readonly Scheduler _scheduler;
        private readonly FileMonitor _configMonitor;
        private HotkeyWatch[] _hotkeys;
        private string ConfigPath => IOPath.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valbera", "hotkeys.xml");
        private ToasterManager _toasterManager;
        private Dispatcher _dispatcher;

        public HotkeyWatcher(Scheduler scheduler, ToasterManager toasterManager)
        {
            _scheduler = scheduler;

            // FileMonitor calls back on a worker thread; Invoke runs Refresh synchronously on the
            // thread that built this watcher, the same thread on which Init runs it.
            _configMonitor = new FileMonitor(ConfigPath, () =>
            {
                _dispatcher.Invoke(Refresh);
            });

            _toasterManager = toasterManager;
            // Dispatcher.CurrentDispatcher is the dispatcher of the constructing thread, here the
            // tray application's thread.
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        public void Init()
        {
            Refresh();
        }

        private void Refresh()
        {
            lock (this)
            {
                // HotkeyManager.Reset runs only when a previous set exists, before the file is
                // read again and each entry is registered.
                if (_hotkeys != null && _hotkeys.Any())
                    HotkeyManager.Reset();


                var configs = HotkeyConfig.ReadXml(ConfigPath);

                _hotkeys = configs.Select(e => new HotkeyWatch(_scheduler, e, _toasterManager)).ToArray();
            }
        }

        public void Dispose()
        {
            HotkeyManager.Dispose();
        }
    }

    public class HotkeyConfig
    {
        public static HotkeyConfig[] ReadXml(string path)
        {
            if (!File.Exists(path))
                return new HotkeyConfig[0];

            // Any read or parse error yields an empty array; entries whose recipe file does not
            // exist are dropped, and a missing RunInAgent counts as true.
            try
            {
                return System.Xml.Linq.XElement.Load(path).Elements("Hotkey").Select(e => new HotkeyConfig
                {
                    Name = e.Attribute("Name")?.Value,
                    Hotkey = e.Attribute("Hotkey")?.Value,
                    Recipe = e.Attribute("Recipe")?.Value,
                    RunInAgent = bool.Parse(e.Attribute("RunInAgent")?.Value ?? "true")
                }).Where(e => File.Exists(e.Recipe)).ToArray();
            }
            catch (Exception) { }
            return new HotkeyConfig[0];
        }

        public string Name { get; set; }
        public string Hotkey { get; set; }
        public string Recipe { get; set; }
        public bool RunInAgent { get; set; }
    }

    public class HotkeyWatch
    {
        HotkeyConfig _config;
        private Scheduler _scheduler;

        /// <summary>
        /// The result of registration is ignored, so a gesture already taken elsewhere is skipped
        /// silently, as is a missing or unparseable gesture or one without a modifier.
        /// </summary>
        public HotkeyWatch(Scheduler scheduler, HotkeyConfig config, ToasterManager toasterManager)
        {
            _scheduler = scheduler;
            _config = config;

            try
            {
                HotkeyManager.RegisterHotKey(config.Hotkey, () =>
                {
                    OnHotKey();
                });
            }
            catch (Exception) { }
        }

        private void OnHotKey()
        {
            // Have to do this clearing magic because otherwise it will get stuck with a wrong value!
            Clipboard.Clear();
            // Up to five Ctrl+C presses 200 ms apart, about one second at most, stopping as soon
            // as the clipboard holds a file list.
            for (int i = 0; i < 5; i++)
            {
                SendKeys.SendWait("^c");
                Thread.Sleep(200);
                if (Clipboard.ContainsFileDropList()) break;
            }
            
            // A selection that is not a file list, such as text, starts no job.
            if (Clipboard.ContainsFileDropList())
            {
                var files = Clipboard.GetFileDropList();
                var filesArray = new string[files.Count];
                files.CopyTo(filesArray, 0);
                // Clipboard order is kept; unlike the folder path, no duplicates are removed.
                if (_config.RunInAgent)
                {
                    _scheduler.EnqueueMessage(new AgentMessage()
                    {
                        RecipePath = _config.Recipe,
                        FileInputPaths = new List<string>(filesArray)
                    });
                }
                else
                {
                    Utils.StartClient(new List<string>(filesArray), _config.Recipe);
                }
            }
        }
    }
}
