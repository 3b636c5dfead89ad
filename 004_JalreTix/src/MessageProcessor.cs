using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace JalreTix
{
    /// <summary>
    /// Turns XML files dropped in the agent-messages folder into scheduled messages.
    /// </summary>
    public class MessageProcessor
    {
        private readonly Scheduler _scheduler;
        readonly XmlSerializer _xmlSerializer;
        private static readonly string MessagesFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valbera", "agent-messages");
        
        // Without the lock we can get weird behavior. I would bet the creation of the directory watcher is causing the right messages to get lost.
        private static object _lock = new object();

        // holds the FileSystemWatcher that monitors the agent-messages directory.
        private FileSystemWatcher _watcher;

        public MessageProcessor(Scheduler scheduler)
        {
            _scheduler = scheduler;
            _xmlSerializer = new XmlSerializer(typeof(AgentMessage));
        }

        public void Init()
        {
            // Files already waiting are handled before the watcher starts.
            ProcessFiles();

            // Created if missing so that the watcher constructor does not throw.
            Directory.CreateDirectory(MessagesFolderPath);

            _watcher = new FileSystemWatcher()
            {
                Path = MessagesFolderPath,
                EnableRaisingEvents = true, // Begin watching.
            };

            _watcher.Created += (object obj, FileSystemEventArgs args) =>
            {
                ProcessFiles();
            };
        }

        /// <summary>
        /// Static lock, so overlapping Created events never process one file twice at once.
        /// </summary>
        void ProcessFiles()
        {
            lock (_lock)
            {

                var folder = new DirectoryInfo(MessagesFolderPath);
                if (!folder.Exists)
                    return;

                // Oldest first, so messages run in the order they were written.
                foreach (var file in folder.GetFiles().AsEnumerable().OrderBy(c => c.CreationTimeUtc).ToList())
                {
                    var path = file.FullName;
                    try
                    {
                        using (var stream = File.OpenRead(path))
                        {
                            // A file that cannot be read or deserialized (yet) is skipped and kept
                            // for the next pass; later files still run.
                            var message = (AgentMessage)_xmlSerializer.Deserialize(stream);
                            message.MessageFilePath = path;
                            stream.Close();
                            _scheduler.EnqueueMessage(message);
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    // Deleted after enqueueing; the processed handler also deletes it, so a
                    // failure here is ignored.
                    try
                    {
                        File.Delete(path);
                    }
                    catch (Exception) { }
                }
            }

        }

    }
}
