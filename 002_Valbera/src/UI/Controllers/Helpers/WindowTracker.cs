/*
 * Remembers the main window's position and size across runs. Move and resize events update a
 * locked snapshot and start a background thread, unless one is already saving. That thread waits
 * until the window has been still for half a second, then saves to the application settings on the
 * GUI thread. At startup, SetWindowSizeAndPosition restores the saved bounds if they still fit a
 * screen, and otherwise centers the window.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Valbera.UI.Controllers.Helpers
{
	class WindowTracker
	{
		private WindowGeometry _windowGeometryCurrent;
		private WindowGeometry _windowGeometrySave;
		private readonly object _lockWindowGeometry = new object();
		/// <summary>
		/// Captured in the constructor, so the tracker must be created on the GUI thread for saves
		/// to run there.
		/// </summary>
		private Dispatcher _GUIDispatcher;

		protected DateTime _dtLastPositionOrSizeChanged;
		/// <summary>
		/// Volatile because it is read on the GUI thread and cleared by the saver thread.
		/// </summary>
		protected volatile bool _isInPositionOrSizeSaving;

		public WindowTracker()
		{
			_GUIDispatcher = Dispatcher.CurrentDispatcher;
		}

		/// <summary>
		/// Expects the window itself as args; any other object makes the cast throw.
		/// </summary>
		public void OnWindowSizeOrPositionChanged(object args)
		{
			var localMainWindow = (Window) args;

			// Hack -- minimized windows have a Left of -32,000
			if (localMainWindow.Left < -31999 || localMainWindow.Top < -31999)
			{
				return;
			}

			lock (_lockWindowGeometry)
			{
				// An event that leaves all four values as they were returns early, so no save is
				// scheduled.
				if (_windowGeometryCurrent.Left == localMainWindow.Left &&
				    _windowGeometryCurrent.Top == localMainWindow.Top &&
				    _windowGeometryCurrent.Width == localMainWindow.Width &&
				    _windowGeometryCurrent.Height == localMainWindow.Height)
				{
					return;
				}

				_windowGeometryCurrent.Left = localMainWindow.Left;
				_windowGeometryCurrent.Top = localMainWindow.Top;
				_windowGeometryCurrent.Width = localMainWindow.Width;
				_windowGeometryCurrent.Height = localMainWindow.Height;
				_dtLastPositionOrSizeChanged = DateTime.Now;
			}

			_dtLastPositionOrSizeChanged = DateTime.Now;

			if (!_isInPositionOrSizeSaving)
			{
				// Set before the thread starts, so the next move event sees it.
				_isInPositionOrSizeSaving = true;
				new System.Threading.Thread(ThreadSaveWindowSizeAndPosition).Start();
			}
		}

		public void OnWindowClose()
		{
			SaveWindowSettings();
		}

		public void SetWindowSizeAndPosition(Window window)
		{
			// Screen.FromPoint returns the nearest screen when the point lies on none, so screen is
			// never null.
			var screen = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(Convert.ToInt32(Core.Properties.Settings.Default.MainWindowLeft),
				Convert.ToInt32(Core.Properties.Settings.Default.MainWindowTop)));
			// Saved bounds may stick out past the screen by up to this margin on each side. For a
			// screen at X 0 with width 1920, a left of -20 passes because -20 + 22 = 2 >= 0, but a
			// left of -30 fails.
			var edgeMargin = 22.0;
			var screenBoundsX = screen.Bounds.X;
			var screenBoundsY = screen.Bounds.Y;
			var screenBoundsWidth = screen.Bounds.Width;
			var screenBoundsHeight = screen.Bounds.Height;
			var isSavedPositionVisible = false;

			if (Core.Properties.Settings.Default.MainWindowLeft + edgeMargin >= screenBoundsX &&
			    Core.Properties.Settings.Default.MainWindowTop + edgeMargin >= screenBoundsY &&
			    Core.Properties.Settings.Default.MainWindowLeft + Core.Properties.Settings.Default.MainWindowWidth - edgeMargin <= screenBoundsX + screenBoundsWidth &&
			    Core.Properties.Settings.Default.MainWindowTop + Core.Properties.Settings.Default.MainWindowHeight - edgeMargin <= screenBoundsY + screenBoundsHeight)
			{
				isSavedPositionVisible = true;
			}

			// Saved sizes of 100 or less on either side are not used, and the window is centered
			// instead.
			if (isSavedPositionVisible &&
				Core.Properties.Settings.Default.MainWindowHeight > 100.0 &&
			    Core.Properties.Settings.Default.MainWindowWidth > 100.0)
			{
				window.Width = Core.Properties.Settings.Default.MainWindowWidth;
				window.Height = Core.Properties.Settings.Default.MainWindowHeight;
				window.Left = Core.Properties.Settings.Default.MainWindowLeft;
				window.Top = Core.Properties.Settings.Default.MainWindowTop;
			}
			else
			{
				window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}
		}

		private void ThreadSaveWindowSizeAndPosition()
		{
			try
			{
				// Save the window size and position only after things have calmed down,
				// then massage it back to the GUI thread to actually *do* it.
				while ((DateTime.Now - _dtLastPositionOrSizeChanged).TotalMilliseconds < 500)
				{
					System.Threading.Thread.Sleep(100);
				}

				lock (_lockWindowGeometry)
				{
					_windowGeometrySave.Left = _windowGeometryCurrent.Left;
					_windowGeometrySave.Top = _windowGeometryCurrent.Top;
					_windowGeometrySave.Width = _windowGeometryCurrent.Width;
					_windowGeometrySave.Height = _windowGeometryCurrent.Height;
				}

				// Invoke blocks until the save finishes on the GUI thread. Only then is the flag
				// cleared, so a new saver can start.
				_GUIDispatcher.Invoke(SaveWindowSettings);
				_isInPositionOrSizeSaving = false;
			}
			catch (Exception e)
			{
				AlertHelpers.ShowException(e);
			}
		}

		private struct WindowGeometry
		{
			public double Left;
			public double Top;
			public double Width;
			public double Height;
		}

		/// <summary>
		/// Writes the current geometry to the settings and persists it; errors are shown to the
		/// user instead of thrown.
		/// </summary>
		private void SaveWindowSettings()
		{
			try
			{
				Core.Properties.Settings.Default.MainWindowLeft = _windowGeometryCurrent.Left;
				Core.Properties.Settings.Default.MainWindowTop = _windowGeometryCurrent.Top;
				Core.Properties.Settings.Default.MainWindowHeight = _windowGeometryCurrent.Height;
				Core.Properties.Settings.Default.MainWindowWidth = _windowGeometryCurrent.Width;
				Core.Properties.Settings.Default.Save();
			}
			catch (Exception e)
			{
				AlertHelpers.ShowException(e);
			}
		}
	}
}
