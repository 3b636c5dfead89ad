/*
 * Calls back when one file is created, deleted or written, by watching its directory and comparing
 * full paths; bursts of write events collapse into one call.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTix
{
	public class FileMonitor
	{
		readonly string _filePath;
		readonly Action _onUpdate;
		private FileSystemWatcher _watcher;
		/// <summary>
		/// Per monitor, so a burst on one file does not swallow another file's callback.
		/// </summary>
		private int _fileSystemWatcherCounts;

		public FileMonitor(string filePath, Action onUpdate)
		{
			_filePath = filePath;
			_onUpdate = onUpdate;
			_watcher = new FileSystemWatcher(Path.GetDirectoryName(filePath))
			{
				NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite
			};
			_watcher.Created += OnCreatedOrDeleted;
			_watcher.Changed += OnChanged;
			_watcher.Deleted += OnCreatedOrDeleted;


			_watcher.IncludeSubdirectories = false;
			_watcher.EnableRaisingEvents = true;
		}

		private async void OnChanged(object sender, FileSystemEventArgs e)
		{
			if (e.FullPath == _filePath)
			{
				// Each write waits 100 ms and only the one that brings the count back to zero
				// calls back: writes at 0, 30 and 60 ms leave counts 2, 1, 0 at 100, 130 and 160
				// ms, so one call.
				Interlocked.Increment(ref _fileSystemWatcherCounts);
				await Task.Delay(100);
				if (Interlocked.Decrement(ref _fileSystemWatcherCounts) == 0)
					_onUpdate();
			}
		}

		private void OnCreatedOrDeleted(object sender, FileSystemEventArgs e)
		{
			if (e.FullPath == _filePath)
				_onUpdate();
		}
	}
}
