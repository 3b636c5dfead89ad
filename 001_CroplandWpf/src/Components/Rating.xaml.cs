using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CroplandWpf.Components
{
    /// <summary>
    /// Interaction logic for Rating.xaml
    /// </summary>
    public partial class Rating : UserControl
    {

        public static readonly DependencyProperty RatedCommandProperty =
                DependencyProperty.Register(
                "RatedCommand", typeof(ICommand), typeof(Rating),
                new PropertyMetadata());

        public ICommand RatedCommand
        {
            get => (ICommand)GetValue(RatedCommandProperty);
            set => SetValue(RatedCommandProperty, value);
        }

        /// <summary>
        /// Highest rating; it must not exceed the number of star buttons.
        /// </summary>
        private int _max = 5;
        public Rating()
        {
            InitializeComponent();
        }

        private static void PropertyChangedCallback(
            DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Rating rating = sender as Rating;
            // Keeps the stars in step when Value changes through a binding, which bypasses the
            // setter; CoerceValueCallback has already clamped the value.
            rating.UpdateRating((int)e.NewValue);
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value", typeof(int), typeof(Rating),
                new FrameworkPropertyMetadata(
                    0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallback, CoerceValueCallback));

        private static object CoerceValueCallback(DependencyObject sender, object value)
        {
            return System.Math.Max(0, System.Math.Min((int)value, ((Rating)sender)._max));
        }

        /// <summary>
        /// Values are clamped to 0.._max however they are set.
        /// </summary>
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set
            {
                if (value < 0)
                {
                    SetValue(ValueProperty, 0);
                }
                else if (value > _max)
                {
                    SetValue(ValueProperty, _max);
                }
                else
                {
                    SetValue(ValueProperty, value);
                }
                UpdateRating(Value);
            }
        }

        /// <summary>
        /// Checks the first value buttons and clears the rest; a value above the button count would
        /// throw.
        /// </summary>
        private void UpdateRating(int value)
        {
            // Set the toggle buttons from 1 to value
            // to mark them as full stars.
            var children = panel.Children;
            for (int i = 0; i < value; i++)
            {
                if (children[i] is ToggleButton tb)
                    tb.IsChecked = true;
            }

            // Set the toggle buttons from value to the last one
            // to mark them as empty stars.
            for (int i = value; i < children.Count; i++)
            {
                if (children[i] is ToggleButton tb)
                    tb.IsChecked = false;
            }
        }
        private void ClickEventHandler(object sender, RoutedEventArgs args)
        {
            var tb = sender as ToggleButton;
            // Each button's Tag holds its star number from 1 to 5.
            var value = int.Parse(tb.Tag.ToString());
            // Goes through the property so the value is clamped and pushed to a two-way binding
            // before the command runs.
            Value = value;

            // invoke command (used to perform review rating changes)
            RatedCommand?.Execute(value);
        }

        private bool IsMouseOverAny()
        {
            var children = panel.Children;
            foreach (var child in children)
            {
                if (child is ToggleButton tb)
                    if (tb.IsMouseOver) return true;
            }

            return false;
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Update the rating to show where the mouse will click.
            var tb = sender as ToggleButton;
            // Shows the hovered rating as a preview without changing Value.
            var value = int.Parse(tb.Tag.ToString());
            UpdateRating(value);
        }
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            var tb = sender as ToggleButton;

            // If the mouse moved on to another button of the control,
            // that button shows the hovered rating.
            if (!tb.IsMouseDirectlyOver && IsMouseOverAny())
                return;

            // The mouse is no longer over the control.
            // Show the value that has been stored.
            UpdateRating(Value);
        }
    }
}
