/*
 * Keeps a DataGridCell's padding in step with an inherited scroll bar width. While IsOperational
 * is true, the cell's right padding is the stored OriginalPadding minus the width inherited
 * through DataGridColumnHelper. When it turns false, the cell gets OriginalPadding back. A change
 * to any of the four inputs reaches OnPropertyChanged, which calls UpdateTargetPadding.
 */
using System.Windows;
using System.Windows.Controls;

namespace CroplandWpf.Components
{
	public class DataGridCellCustomPaddingHelper : FrameworkElement
	{
		#region DP

		public static readonly DependencyProperty OriginalPaddingProperty =
			DependencyProperty.Register(
				nameof(OriginalPadding),
				typeof(Thickness),
				typeof(DataGridCellCustomPaddingHelper),
				new PropertyMetadata());

		public Thickness OriginalPadding
		{
			get { return (Thickness) GetValue(OriginalPaddingProperty); }
			set { SetValue(OriginalPaddingProperty, value); }
		}

		/// <summary>
		/// The cell's own padding is never read. OriginalPadding must be set separately, or the
		/// all-zero Thickness default is what gets applied.
		/// </summary>
		public static readonly DependencyProperty TargetProperty =
			DependencyProperty.Register(
				nameof(Target),
				typeof(DataGridCell),
				typeof(DataGridCellCustomPaddingHelper),
				new PropertyMetadata());

		public DataGridCell Target
		{
			get { return (DataGridCell) GetValue(TargetProperty); }
			set { SetValue(TargetProperty, value); }
		}

		/// <summary>
		/// It defaults to false, so setting Target or OriginalPadding changes nothing on the cell
		/// until this turns true.
		/// </summary>
		public static readonly DependencyProperty IsOperationalProperty =
			DependencyProperty.Register(
				nameof(IsOperational),
				typeof(bool),
				typeof(DataGridCellCustomPaddingHelper),
				new PropertyMetadata());

		public bool IsOperational
		{
			get { return (bool) GetValue(IsOperationalProperty); }
			set { SetValue(IsOperationalProperty, value); }
		}

		#endregion

		#region OnPropertyChanged

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			// The inherited width is listed here so that a change passed down from an ancestor
			// also updates the padding.
			if (Equals(e.Property, OriginalPaddingProperty)
				|| Equals(e.Property, TargetProperty)
				|| Equals(e.Property, DataGridColumnHelper.VerticalScrollBarWidthInheritedProperty)
				|| Equals(e.Property, IsOperationalProperty))
			{
				// When IsOperational turns false the target goes back to OriginalPadding; while
				// it stays false nothing runs.
				if (IsOperational || Equals(e.Property, IsOperationalProperty))
				{
					UpdateTargetPadding();
				}
			}
		}

		private void UpdateTargetPadding()
		{
			// With no Target, the update does nothing. Setting Target later runs it again through
			// OnPropertyChanged.
			if (Target != null)
			{
				// For example, an OriginalPadding of (4,2,20,2) with an inherited width of 17
				// gives (4,2,3,2).
				Target.Padding = IsOperational
					? new Thickness(
						OriginalPadding.Left,
						OriginalPadding.Top,
						OriginalPadding.Right - DataGridColumnHelper.GetVerticalScrollBarWidthInherited(this),
						OriginalPadding.Bottom)
					: OriginalPadding;
			}
		}

		#endregion
	}
}
