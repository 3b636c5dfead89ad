/*
 * Registers an inheriting attached double so that a scrollbar width set on a grid flows down the
 * element tree to its cells. Elements with no value set on themselves or any ancestor read the
 * default of 0.
 */
using System.Windows;

namespace CroplandWpf.Components
{
	public static class DataGridColumnHelper
	{
		/// <summary>
		/// Width of the grid's vertical scrollbar, inherited down to the cells.
		/// </summary>
		public static readonly DependencyProperty VerticalScrollBarWidthInheritedProperty =
			DependencyProperty.RegisterAttached(
				"VerticalScrollBarWidthInherited",
				typeof(double),
				typeof(DataGridColumnHelper),
				new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.Inherits));

		public static double GetVerticalScrollBarWidthInherited(DependencyObject obj)
		{
			// The unboxing cast holds because the property is registered as double with a double
			// default.
			return (double) obj.GetValue(VerticalScrollBarWidthInheritedProperty);
		}

		public static void SetVerticalScrollBarWidthInherited(DependencyObject obj, double value)
		{
			obj.SetValue(VerticalScrollBarWidthInheritedProperty, value);
		}
	}
}
