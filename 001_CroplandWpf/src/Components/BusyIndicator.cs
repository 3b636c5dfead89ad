/*
 * A templated control drawn by its default style; it is disabled and ignores hit testing, so it
 * does not take mouse input.
 */
using System.Windows;
using System.Windows.Controls;

namespace CroplandWpf.Components
{
    public class BusyIndicator : Control
    {
        static BusyIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BusyIndicator), new FrameworkPropertyMetadata(typeof(BusyIndicator)));
        }
		public BusyIndicator()
		{
			IsEnabled = false;
			IsHitTestVisible = false;
		}
	}
}
