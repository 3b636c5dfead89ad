/*
 * Holds a time both as a single TimeSpan and as separate Hours, Minutes and Seconds, and keeps the
 * two in step. Setting TimeSpan splits it into the parts, and setting a part rebuilds TimeSpan.
 * Two private flags break the loop these updates would otherwise form. The parts are clamped by
 * coercion, with the hour limit depending on DisplayFormat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace CroplandWpf.Components
{
	public class TimePickerValue : DependencyObject
	{
		public TimePickerValue() { }
		
		/// <summary>
		/// Set while TimeSpan is rebuilt from the parts, so the resulting TimeSpan change is not
		/// split back into them.
		/// </summary>
		private bool _denyTimeSpanUpdate = false;
		/// <summary>
		/// Set while the parts are written from a new TimeSpan, so each single part change does not
		/// rebuild TimeSpan from a mix of new and old parts.
		/// </summary>
		private bool _denyValuesUpdate = false;

		public static readonly DependencyProperty DisplayFormatProperty = DependencyProperty.Register("DisplayFormat",
																									  typeof(TimeFormat),
																									  typeof(TimePickerValue),
																									  new PropertyMetadata());
		/// <summary>
		/// Each part has a coerce callback but no change callback; syncing with TimeSpan happens in
		/// OnPropertyChanged.
		/// </summary>
		public static readonly DependencyProperty HoursProperty = DependencyProperty.Register("Hours",
																							  typeof(Int32),
																							  typeof(TimePickerValue),
																							  new PropertyMetadata(0, null, CoerceHoursValue));
		public static readonly DependencyProperty MinutesProperty = DependencyProperty.Register("Minutes",
																								typeof(Int32),
																								typeof(TimePickerValue),
																								new PropertyMetadata(0, null, CoerceMinuteSecondValue));
		public static readonly DependencyProperty SecondsProperty = DependencyProperty.Register("Seconds",
																								typeof(Int32),
																								typeof(TimePickerValue),
																								new PropertyMetadata(0, null, CoerceMinuteSecondValue));
		public static readonly DependencyProperty TimeSpanProperty = DependencyProperty.Register("TimeSpan",
																								 typeof(TimeSpan),
																								 typeof(TimePickerValue),
																								 new PropertyMetadata());
		private static readonly List<DependencyProperty> _valueProperties = new List<DependencyProperty>()
		{
			HoursProperty,
			MinutesProperty,
			SecondsProperty
		};

		public TimeFormat DisplayFormat
		{
			get => (TimeFormat)GetValue(DisplayFormatProperty);
			set => SetValue(DisplayFormatProperty, value);
		}
		public Int32 Hours
		{
			get => (Int32)GetValue(HoursProperty);
			set => SetValue(HoursProperty, value);
		}
		public Int32 Minutes
		{
			get => (Int32)GetValue(MinutesProperty);
			set => SetValue(MinutesProperty, value);
		}
		public Int32 Seconds
		{
			get => (Int32)GetValue(SecondsProperty);
			set => SetValue(SecondsProperty, value);
		}
		/// <summary>
		/// Clamps to 0..59, so 75 becomes 59 and -5 becomes 0. Values that are not Int32, or
		/// objects that are not TimePickerValue, pass through unchanged.
		/// </summary>
		private static object CoerceMinuteSecondValue(DependencyObject o, object value)
		{
			var timePickerValue = o as TimePickerValue;

			if (timePickerValue != null && value is Int32)
			{
				var intValue = (Int32)value;

				if (intValue < 0)
				{
					return 0;
				}
				else if (intValue > 59)
				{
					return 59;
				}
			}

			return value;
		}
		private static object CoerceHoursValue(DependencyObject o, object value)
		{
			var timePickerValue = o as TimePickerValue;

			if (timePickerValue != null && value is Int32)
			{
				var intValue = (Int32)value;

				if (intValue < 0)
				{
					return 0;
				}
				else
				{
					// The Long format allows 0..23, and any other format caps at 11, so 13 becomes
					// 11.
					var maxValue = timePickerValue.DisplayFormat == TimeFormat.Long ? 23 : 11;

					return Math.Min(maxValue, intValue);
				}
			}

			return value;
		}
		public TimeSpan TimeSpan
		{
			get => (TimeSpan)GetValue(TimeSpanProperty);
			set => SetValue(TimeSpanProperty, value);
		}
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			if (!_denyTimeSpanUpdate && e.Property == TimeSpanProperty)
			{
				_denyValuesUpdate = true;

				var value = (TimeSpan)e.NewValue;

				// Days are dropped: the Hours of 1.02:00:00 is 2. A negative span gives negative
				// parts, which coercion turns into 0.
				Hours = value.Hours;
				Minutes = value.Minutes;
				Seconds = value.Seconds;

				_denyValuesUpdate = false;
			}
			// The part assignments in the block above re-enter this method while _denyValuesUpdate
			// is set, so they skip this block. The outer TimeSpan change is not a part property,
			// so it skips this block too.
			if (!_denyValuesUpdate && _valueProperties.Contains(e.Property))
			{
				_denyTimeSpanUpdate = true;

				// Rebuilds TimeSpan from all three parts; e.g. with Hours 1 and Seconds 0, setting
				// Minutes to 45 gives 01:45:00.
				TimeSpan = new TimeSpan(Hours, Minutes, Seconds);

				_denyTimeSpanUpdate = false;
			}
		}
	}
}
