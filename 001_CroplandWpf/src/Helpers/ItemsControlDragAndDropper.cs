/*
 * Reorders items of an ItemsControl by mouse drag, with the public handlers taking that control's
 * mouse and drag events and sharing the fields below. Mouse down records the item data that
 * ItemUtils finds for the clicked TextBlock, its index and the screen position. Mouse move starts
 * DoDragDrop once the horizontal distance passes the system drag threshold. DragEnter darkens the
 * target item's border, and Drop hands the control, the dragged data and the target index to the
 * command from ItemDropHelper, then restores the border.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CroplandWpf.Adorners;
using CroplandWpf.Attached;
using CroplandWpf.MVVM;
using CroplandWpf.Utils;
using Point = System.Windows.Point;

namespace CroplandWpf.Helpers
{
    /// <summary>
    /// Keeps drag state between the handlers of one ItemsControl. Mouse down sets it, and it is
    /// cleared when the button is released or after DoDragDrop returns.
    /// </summary>
    internal class ItemsControlDragAndDropper
    {
        private int? _draggedItemIndex;
        private InsertionAdorner _insertionAdorner;
        private object _draggedData;
        private Point? _initialPosition;
        private Border _borderToDropInto;
        private Brush _brushDefaultBorderBackground;

        public void OnItemsControlMouseLeftButtonDown(object sender, MouseButtonEventArgs e, Window window)
        {
            var itemsControl = sender as ItemsControl;
            var textBlock = e.OriginalSource as TextBlock;
            if(textBlock == null)
            {
                // Clicking the item's background Border instead of its text still finds a
                // TextBlock: one nested in the first TextBlock under child index 3 of the border's
                // parent.
                Border border = e.OriginalSource as Border;
                if (border != null && border.Name == "borderBackground")
                {
                    textBlock = TreeHelper.FindChild<TextBlock>(TreeHelper.FindChild<TextBlock>(VisualTreeHelper.GetChild(VisualTreeHelper.GetParent(border), 3)));
                }
            }

            if (textBlock == null) return;
            if (itemsControl == null || textBlock == null) return;

            _draggedData = ItemUtils.GetItemData(itemsControl, textBlock);
            if (_draggedData == null)
            {
                return;
            }

            if (window == null) return;
            // Kept in screen coordinates so MouseMove can measure distance from a point taken the
            // same way.
            _initialPosition = window.PointToScreen(e.GetPosition(window));

            _draggedItemIndex = ItemUtils.GetItemIndex(itemsControl, _draggedData);

        }

        public void OnItemsControlMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button before the drag threshold clears the pending state, so a plain
            // click never starts a drag.
            CleanUpData();
        }

        public void OnItemsControlDragEnter(object sender, DragEventArgs e)
        {
            ItemsControl itemsControl = (ItemsControl)sender;
            if (itemsControl == null)
            {
                return;
            }
            object dataUnderMouse = ItemUtils.GetItemData(itemsControl, e.OriginalSource as DependencyObject);
            int? dataUnderMouseIndex = ItemUtils.GetItemIndex(itemsControl, dataUnderMouse);

            if (!dataUnderMouseIndex.HasValue) return;
            // A spot with no item index, or the dragged item itself, is not highlighted.
            if (_draggedItemIndex == dataUnderMouseIndex) return;

            _borderToDropInto = GetBorder(e.OriginalSource);

            if (_borderToDropInto != null)
            {
                // The original background is saved so DragLeave can put it back.
                _brushDefaultBorderBackground = _borderToDropInto.Background;
                _borderToDropInto.Background = GetMoreDarkBrush();
            }
        }

        private Brush GetMoreDarkBrush()
        {
            double ratio = 0.8;
            Brush brush = _borderToDropInto.Background; 
            SolidColorBrush srcBrush = _borderToDropInto.Background as SolidColorBrush;
            if (srcBrush != null)
            {
                var components = new List<byte>() { srcBrush.Color.R, srcBrush.Color.G, srcBrush.Color.B };
                byte low = components.Min();

                // delta is 20% of the smallest RGB component and is subtracted from all three,
                // with alpha kept: 200,150,100 becomes 180,130,80. A brush that is not a
                // SolidColorBrush is returned unchanged.
                byte delta = (byte)(low - ratio * low);
                Func<byte, byte> getComponent = colorComponent => (byte)Math.Max((colorComponent - delta), 0);
                brush = new SolidColorBrush(Color.FromArgb(srcBrush.Color.A, getComponent(srcBrush.Color.R), getComponent(srcBrush.Color.G), getComponent(srcBrush.Color.B)));
            }
            return brush;
        }


        public void OnItemsControlMouseMove(object sender, MouseEventArgs e, Window win)
        {
            if (_draggedData == null || !_initialPosition.HasValue)
                return;

            ItemsControl itemsControl = sender as ItemsControl;
            if (itemsControl == null)
            {
                return;
            }
            Point currentPosition = win.PointToScreen(e.GetPosition(win));

            if (!MovedEnoughForDrag((_initialPosition - currentPosition).Value))
            {
                return;
            }


            // DoDragDrop blocks until the drop ends or is cancelled, so the Drop handler still
            // sees _draggedData before CleanUpData clears it.
            DragDrop.DoDragDrop(itemsControl, _draggedData, DragDropEffects.Move);

            CleanUpData();
        }

        public void OnItemsControlDrop(object sender, DragEventArgs e)
        {
            ItemsControl itemsControl = sender as ItemsControl;
            if (itemsControl == null)
            {
                return;
            }
            object dataUnderMouse = ItemUtils.GetItemData(itemsControl, e.OriginalSource as DependencyObject);
            // A drop outside any item yields a null index, and DropItemAt then does nothing.
            DropItemAt(ItemUtils.GetItemIndex(itemsControl, dataUnderMouse), itemsControl);
            // No DragLeave follows a drop, so the highlighted target is restored here.
            OnItemsControlDragLeave(sender, e);
        }

        public void OnItemsControlDragLeave(object sender, DragEventArgs e)
        {
            if(_brushDefaultBorderBackground != null && _borderToDropInto != null)
                _borderToDropInto.Background = _brushDefaultBorderBackground;

            if (_insertionAdorner != null)
            {
                CleanUpInsertionAdorner();
            }
        }

        private Border GetBorder(object originalSource)
        {
            TextBlock textBlock = originalSource as TextBlock;
            if (textBlock == null)
            {
                return originalSource as Border;
            }

            // Five visual parents up from the TextBlock, the child at index 1 is taken as the
            // border, so this relies on the exact tree shape of the item template.
            DependencyObject depObj = VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(textBlock)))));

            return (Border)VisualTreeHelper.GetChild(depObj, 1);
        }

        /// <summary>
        /// Only the X distance is compared with the system minimum, so purely vertical motion never
        /// starts a drag.
        /// </summary>
        private static bool MovedEnoughForDrag(Vector delta)
        {
            return Math.Abs(delta.X) > SystemParameters.MinimumHorizontalDragDistance;
        }

        private void CleanUpData()
        {
            _initialPosition = null;

            _draggedData = null;

            _insertionAdorner?.Detach();
            _insertionAdorner = null;
            _draggedItemIndex = null;
        }
        private void CleanUpInsertionAdorner()
        {
            _insertionAdorner.Detach();
            _insertionAdorner = null;
        }

        private void DropItemAt(int? droppedItemIndex, ItemsControl itemsControl)
        {
            if (!droppedItemIndex.HasValue) return;

            // The command gets a Tuple of the control, the dragged data and the target index; with
            // no command attached nothing runs.
            ItemDropHelper.GetItemDropCommand(itemsControl)
                    ?.Execute(new Tuple<ItemsControl, object, int>(itemsControl, _draggedData, droppedItemIndex.Value));
        }
    }
}
