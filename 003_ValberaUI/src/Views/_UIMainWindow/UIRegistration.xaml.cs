/*
 * Each time this view becomes visible, keyboard focus moves to its license box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Valbera.UI.Views._UIMainWindow
{
	public partial class UIRegistration
	{
		public UIRegistration()
		{
			InitializeComponent();
		}

		private void UIElement_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Becoming hidden raises the same event, so this check limits focusing to the visible
			// case.
			if (Visibility == Visibility.Visible)
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => {
					Keyboard.Focus(LicenseTextBox);
				}));
			}
		}
	}
}
