using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CroplandWpf.Helpers;

namespace CroplandWpf.Components
{
    /// <summary>
    /// Items control whose items can be reordered by drag and drop (see Attached.ItemDropHelper),
    /// and which reports in FullWidth the width all its items would take on one line.
    /// </summary>
    public class RemovableItemsItemsControl : ItemsControl
    {
        public static readonly DependencyProperty FullWidthProperty =
            DependencyProperty.Register(nameof(FullWidth), typeof(double), typeof(RemovableItemsItemsControl), new PropertyMetadata(0d));

        public double FullWidth
        {
            get { return (double)GetValue(FullWidthProperty); }
            private set { SetValue(FullWidthProperty, value); }
        }

        public RemovableItemsItemsControl()
        {
            var dragAndDropper = new ItemsControlDragAndDropper();
            AllowDrop = true;
            PreviewMouseLeftButtonDown += (sender, e) => dragAndDropper.OnItemsControlMouseLeftButtonDown(sender, e, Window.GetWindow(this));
            PreviewMouseLeftButtonUp += dragAndDropper.OnItemsControlMouseLeftButtonUp;
            MouseMove += (sender, e) =>
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    dragAndDropper.OnItemsControlMouseMove(sender, e, Window.GetWindow(this));
                }
            };
            DragEnter += dragAndDropper.OnItemsControlDragEnter;
            DragLeave += dragAndDropper.OnItemsControlDragLeave;
            Drop += dragAndDropper.OnItemsControlDrop;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            FullWidth = base.MeasureOverride(new Size(double.PositiveInfinity, constraint.Height)).Width;
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// A collapsed control is not measured by the layout, so its full width is measured here once the item
        /// containers follow the change; the items come back when they fit again.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (Visibility == Visibility.Collapsed)
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    FullWidth = base.MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity)).Width;
                    InvalidateMeasure();
                }), DispatcherPriority.Loaded);
        }
    }
}
