/*
 * When this view becomes visible, keyboard focus moves to its email box so the user can start
 * typing at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Valbera.UI.Views._UIMainWindow
{
	public partial class UICreateRegistration
	{
		public UICreateRegistration()
		{
			InitializeComponent();
		}

		private void UIElement_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (Visibility == Visibility.Visible)
			{
				// Focus is queued at Render priority so it is set after the pending layout pass.
				Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => {
					Keyboard.Focus(EmailTextBox);
				}));
			}
		}
	}
}
