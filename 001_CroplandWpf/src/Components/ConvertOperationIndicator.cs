/*
 * Declares a lookless control that only holds two text values and two brushes as dependency
 * properties and has no logic of its own. Its look comes from the style keyed to its type, and
 * that style's template decides how the four values are shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CroplandWpf.Components
{
	public class ConvertOperationIndicator : Control
	{
		static ConvertOperationIndicator()
		{
			// Overriding the default style key makes WPF look up the style keyed by this type
			// rather than the base Control style. Without it the control would have no template
			// and would render nothing.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
				typeof(ConvertOperationIndicator),
				new FrameworkPropertyMetadata(typeof(ConvertOperationIndicator)));
		}

		#region DP

		#region From

		/// <summary>
		/// No default value and no change callback are given, so From is null until it is set or
		/// bound, and the control itself reacts to no change.
		/// </summary>
		public static readonly DependencyProperty FromProperty =
			DependencyProperty.Register(
				nameof(From),
				typeof(string),
				typeof(ConvertOperationIndicator),
				new PropertyMetadata());

		public string From
		{
			get { return (string) GetValue(FromProperty); }
			set { SetValue(FromProperty, value); }
		}

		#endregion

		#region To

		public static readonly DependencyProperty ToProperty =
			DependencyProperty.Register(
				nameof(To),
				typeof(string),
				typeof(ConvertOperationIndicator),
				new PropertyMetadata());

		public string To
		{
			get { return (string) GetValue(ToProperty); }
			set { SetValue(ToProperty, value); }
		}

		#endregion

		#region FromBackground

		/// <summary>
		/// The brush likewise starts null, which paints nothing, until the style or a caller
		/// supplies one.
		/// </summary>
		public static readonly DependencyProperty FromBackgroundProperty =
			DependencyProperty.Register(
				nameof(FromBackground),
				typeof(Brush),
				typeof(ConvertOperationIndicator),
				new PropertyMetadata());

		public Brush FromBackground
		{
			get { return (Brush) GetValue(FromBackgroundProperty); }
			set { SetValue(FromBackgroundProperty, value); }
		}

		#endregion

		#region ToBackground

		public static readonly DependencyProperty ToBackgroundProperty =
			DependencyProperty.Register(
				nameof(ToBackground),
				typeof(Brush),
				typeof(ConvertOperationIndicator),
				new PropertyMetadata());

		public Brush ToBackground
		{
			get { return (Brush) GetValue(ToBackgroundProperty); }
			set { SetValue(ToBackgroundProperty, value); }
		}

		#endregion

		#endregion
	}
}
