/*
 * A horizontal stack panel that keeps children visible, left to right, while their summed desired
 * widths fit within AvailableWidth, and collapses the rest. It runs the check again after every
 * render size change and whenever AvailableWidth changes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CroplandWpf.Components
{
    public class AutoHideStackPanel : StackPanel
    {
        /// <summary>
        /// AvailableWidth defaults to 0.0, so until it is set, every child with a positive desired
        /// width is collapsed.
        /// </summary>
        public static readonly DependencyProperty AvailableWidthProperty =
            DependencyProperty.Register("AvailableWidth", typeof(double), typeof(AutoHideStackPanel), new PropertyMetadata());

        public double AvailableWidth
        {
            get => (double) GetValue(AvailableWidthProperty);
            set => SetValue(AvailableWidthProperty, value);
        }

        public AutoHideStackPanel()
        {
            Orientation = Orientation.Horizontal;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            EnsureVisibility();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == AvailableWidthProperty)
            {
                EnsureVisibility();
            }
        }

        private void EnsureVisibility()
        {
            if (Children.Count == 0)
                return;

            double renderedWidth = 0;
            // Children that are not FrameworkElements are skipped and keep their current
            // visibility.
            var frameworkChildren = Children.OfType<FrameworkElement>();
            // renderedWidth adds every child's width, shown or not, so once one child overflows,
            // all later ones collapse too, even narrow ones. Example: with AvailableWidth 100 and
            // widths 60, 50 and 30, the first fits at 60, the second fails at 110 and the third
            // fails at 140.
            foreach (var element in frameworkChildren)
            {
                // Made visible and measured first so its desired width is not that of a collapsed element.
                element.Visibility = Visibility.Visible;
                element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var elementWidth = element.DesiredSize.Width;
                element.Visibility = (elementWidth + renderedWidth <= AvailableWidth) ? Visibility.Visible : Visibility.Collapsed;
                renderedWidth += elementWidth;
            }
        }
    }
}
