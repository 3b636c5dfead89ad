/*
 * Tray application context that wires the agent together: it builds one ToasterManager and one
 * Scheduler, then starts the message, folder and hotkey watchers that feed jobs into that
 * scheduler, and offers Open and Exit from the tray icon.
 */
using JalreTix.Properties;
using System;
using System.IO;
using System.Windows.Forms;

namespace JalreTix
{
	public class Context : ApplicationContext
	{
		/// <summary>
		/// The <see cref="NotifyIcon" /> object is used to allow us to interact with the 
		/// system tray area of the Windows interface.
		/// </summary>
		private NotifyIcon _notifyIcon;
		private readonly Scheduler _scheduler;
		private readonly FolderWatcher _folderWatcher;
		private readonly HotkeyWatcher _hotkeyWatcher;
		private static MessageProcessor _messageProcessor;

		readonly ToasterManager _toasterManager;

		public Context()
		{
			// Initialize Tray Icon
			SetupTrayIcon();
			_toasterManager = new ToasterManager();

			_scheduler = new Scheduler(_toasterManager);
			// Once a job is processed, the file its message was read from, if any, is deleted;
			// hotkey and folder jobs carry no such path.
			_scheduler.Processed += (sender, args) =>
			{
				var messageFilePath = args.Message.MessageFilePath;
				if (!string.IsNullOrEmpty(messageFilePath) && File.Exists(messageFilePath))
					File.Delete(messageFilePath);
			};
			_messageProcessor = new MessageProcessor(_scheduler);
			_messageProcessor.Init();

			_folderWatcher = new FolderWatcher(_scheduler);
			_folderWatcher.Init();

			_hotkeyWatcher = new HotkeyWatcher(_scheduler, _toasterManager);
			_hotkeyWatcher.Init();
		}

		private void SetupTrayIcon()
		{
			MenuItem openItem = new MenuItem("Open Valbera", Open) { Tag = "Open" };
			MenuItem exitItem = new MenuItem("Exit", Exit);

			_notifyIcon = new NotifyIcon
			{
				Icon = Resources.Valbera,
				ContextMenu = new ContextMenu(new[] { openItem, exitItem }),
				Visible = true
			};
			_notifyIcon.Click += Open;
		}

		private void Exit(object sender, EventArgs e)
		{
			_notifyIcon.Visible = false;
			_folderWatcher?.Dispose();
			_hotkeyWatcher?.Dispose();
			try
			{
				// Clear all down-level notifications, will not clear outstanding Toasts
				Microsoft.Toolkit.Uwp.Notifications.ToastNotificationManagerCompat.History.Clear();
			}
			catch (Exception) { }

			Application.Exit();
		}

		private void Open(object sender, EventArgs e)
		{
			// The icon's Click also fires on right-click, so from the icon only a left click opens
			// the client; Tag is an object, so the menu test compares references and matches
			// because both sides are the same interned literal "Open".
			if (sender is NotifyIcon && (e as MouseEventArgs)?.Button == MouseButtons.Left || (sender as MenuItem)?.Tag == "Open")
				Utils.StartClient();
		}
	}
}
