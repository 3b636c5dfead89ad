/*
 * A time picker control that keeps a selected TimeSpan, which two commands step up or down by
 * Stride. Its Presets list holds every time from Minimum up to, but not including, Maximum at
 * Stride intervals. Each change of TimeSpan is pushed into the Value object, which splits it into
 * hours, minutes and seconds. Presets is rebuilt when the template is applied and whenever
 * Minimum, Maximum or Stride changes, so the list tracks the current bounds.
 */
using CroplandWpf.MVVM;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace CroplandWpf.Components
{
	public class TimePicker : Control
	{
		static TimePicker()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TimePicker), new FrameworkPropertyMetadata(typeof(TimePicker)));
		}

		/// <summary>
		/// Commands, Value and Presets are created per instance here, because a reference default
		/// in PropertyMetadata would be one object shared by every picker. Value must exist before
		/// TimeSpan is set, since OnPropertyChanged writes into it.
		/// </summary>
		public TimePicker()
		{
			DecreaseValueCommand = new DelegateCommand(DecreaseValueCommand_Execute, DecreaseValueCommand_CanExecute);
			IncreaseValueCommand = new DelegateCommand(IncreaseValueCommand_Execute, IncreaseValueCommand_CanExecute);
			Value = new TimePickerValue();
			Presets = new ObservableCollection<TimeSpan>();
		}

		public static readonly DependencyProperty DisplayFormatProperty = DependencyProperty.Register("DisplayFormat",
																									  typeof(TimePickerFormat),
																									  typeof(TimePicker),
																									  new PropertyMetadata());
		/// <summary>
		/// The defaults cover one day in 30-minute steps, 00:00 to 23:59:59. This gives 48 presets,
		/// from 00:00 to 23:30.
		/// </summary>
		public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum",
																								typeof(TimeSpan),
																								typeof(TimePicker),
																								new PropertyMetadata(new TimeSpan(0, 0, 0)));
		public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum",
																								typeof(TimeSpan),
																								typeof(TimePicker),
																								new PropertyMetadata(new TimeSpan(23, 59, 59)));
		public static readonly DependencyProperty StrideProperty = DependencyProperty.Register("Stride",
																							   typeof(TimeSpan),
																							   typeof(TimePicker),
																							   new PropertyMetadata(TimeSpan.FromMinutes(30)));
		/// <summary>
		/// The property is named like its type, so inside this class TimeSpan.Add and
		/// TimeSpan.Subtract call instance methods on this property's value.
		/// </summary>
		public static readonly DependencyProperty TimeSpanProperty = DependencyProperty.Register("TimeSpan",
																								 typeof(TimeSpan),
																								 typeof(TimePicker),
																								 new PropertyMetadata());
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
																							  typeof(TimePickerValue),
																							  typeof(TimePicker),
																							  new PropertyMetadata());
		public static readonly DependencyProperty IsDropdownOpenProperty = DependencyProperty.Register("IsDropdownOpen",
																									   typeof(Boolean),
																									   typeof(TimePicker),
																									   new PropertyMetadata());
		public static readonly DependencyProperty PresetsProperty = DependencyProperty.Register("Presets",
																								typeof(ObservableCollection<TimeSpan>),
																								typeof(TimePicker),
																								new PropertyMetadata());

		public static readonly DependencyProperty DecreaseValueCommandProperty = DependencyProperty.Register("DecreaseValueCommand",
																											typeof(DelegateCommand),
																											typeof(TimePicker),
																											new PropertyMetadata());
		public static readonly DependencyProperty IncreaseValueCommandProperty = DependencyProperty.Register("IncreaseValueCommand",
																											typeof(DelegateCommand),
																											typeof(TimePicker),
																											new PropertyMetadata());


		public TimePickerFormat DisplayFormat
		{
			get => (TimePickerFormat)GetValue(DisplayFormatProperty);
			set => SetValue(DisplayFormatProperty, value);
		}
		public TimeSpan Minimum
		{
			get => (TimeSpan)GetValue(MinimumProperty);
			set => SetValue(MinimumProperty, value);
		}
		public TimeSpan Maximum
		{
			get => (TimeSpan)GetValue(MaximumProperty);
			set => SetValue(MaximumProperty, value);
		}
		public TimeSpan Stride
		{
			get => (TimeSpan)GetValue(StrideProperty);
			set => SetValue(StrideProperty, value);
		}
		public TimeSpan TimeSpan
		{
			get => (TimeSpan)GetValue(TimeSpanProperty);
			set => SetValue(TimeSpanProperty, value);
		}
		public TimePickerValue Value
		{
			get => (TimePickerValue)GetValue(ValueProperty);
			private set => SetValue(ValueProperty, value);
		}
		public Boolean IsDropdownOpen
		{
			get => (Boolean)GetValue(IsDropdownOpenProperty);
			set => SetValue(IsDropdownOpenProperty, value);
		}
		public ObservableCollection<TimeSpan> Presets
		{
			get => (ObservableCollection<TimeSpan>)GetValue(PresetsProperty);
			private set => SetValue(PresetsProperty, value);
		}

		public DelegateCommand DecreaseValueCommand
		{
			get => (DelegateCommand)GetValue(DecreaseValueCommandProperty);
			private set => SetValue(DecreaseValueCommandProperty, value);
		}
		public DelegateCommand IncreaseValueCommand
		{
			get => (DelegateCommand)GetValue(IncreaseValueCommandProperty);
			private set => SetValue(IncreaseValueCommandProperty, value);
		}

		/// <summary>
		/// Only TimeSpan flows into Value here. Minimum, Maximum and Stride each trigger a full
		/// rebuild of Presets.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == TimeSpanProperty)
			{
				// Setting Value.TimeSpan makes Value split the time into Hours, Minutes and
				// Seconds.
				Value.TimeSpan = (TimeSpan)e.NewValue;
			}

			if (e.Property == MinimumProperty ||
				e.Property == MaximumProperty ||
				e.Property == StrideProperty)
			{
				RefreshPresets();
			}
		}
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Default values of Minimum, Maximum and Stride raise no change notification. Without
			// this call, Presets would stay empty for a picker that keeps all three defaults.
			RefreshPresets();
		}
		private void RefreshPresets()
		{
			// The same collection is cleared and refilled rather than replaced, so anything bound
			// to Presets sees the update through collection notifications.
			Presets.Clear();

			// The upper bound is exclusive, and if Minimum is not below Maximum the list stays
			// empty. Stride must be positive, or time never reaches Maximum.
			for (var time = Minimum; time < Maximum; time = time.Add(Stride))
			{
				Presets.Add(time);
			}
		}

		/// <summary>
		/// Both commands are always enabled; no check against Minimum or Maximum is made.
		/// </summary>
		private bool DecreaseValueCommand_CanExecute(Object arg)
		{
			return true;
		}
		private void DecreaseValueCommand_Execute(Object obj)
		{
			// Steps down by one Stride with no clamp; e.g. 00:00 minus 30 minutes gives -00:30.
			TimeSpan = TimeSpan.Subtract(Stride);
		}
		private bool IncreaseValueCommand_CanExecute(Object arg)
		{
			return true;
		}
		private void IncreaseValueCommand_Execute(Object obj)
		{
			// Steps up by one Stride with no clamp; e.g. 23:30 plus 30 minutes gives 1.00:00, a
			// full day.
			TimeSpan = TimeSpan.Add(Stride);
		}
	}
}
