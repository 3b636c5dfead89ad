/*
 * A control with a text label and an IsDragOver flag. The flag is set true when a drag enters and
 * false when the drag leaves or drops, so a style can react to the drag state. The drag handlers
 * are attached on Loaded and detached on Unloaded, so the flag follows drags only while the
 * control is loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace CroplandWpf.Components
{
    public class DropZone : Control
    {
        public static readonly DependencyProperty TextProperty =
                DependencyProperty.Register("Text", typeof(string), typeof(DropZone),
                new PropertyMetadata((string)null));

        /// <summary>
        /// IsDragOver has a public setter, so code or bindings can change it outside the drag
        /// handlers as well.
        /// </summary>
        public static readonly DependencyProperty IsDragOverProperty =
                    DependencyProperty.Register("IsDragOver", typeof(bool), typeof(DropZone),
                    new PropertyMetadata(false));

        public DropZone()
        {
            Loaded += DropZone_Loaded;
            Unloaded += DropZone_Unloaded;
        }

        private void DropZone_Loaded(object sender, RoutedEventArgs e)
        {
            // Added without handledEventsToo, so drag events that a child marks as handled before
            // they bubble up here do not change the flag.
            this.AddHandler(DragEnterEvent, new DragEventHandler(Control_DragEnter));
            this.AddHandler(DragLeaveEvent, new DragEventHandler(Control_DragLeave));
            this.AddHandler(DropEvent, new DragEventHandler(Control_Drop));
        }

        private void DropZone_Unloaded(object sender, RoutedEventArgs e)
        {
            // RemoveHandler matches delegates by target and method, so these new delegates remove
            // the ones that were added on Loaded.
            this.RemoveHandler(DragEnterEvent, new DragEventHandler(Control_DragEnter));
            this.RemoveHandler(DragLeaveEvent, new DragEventHandler(Control_DragLeave));
            this.RemoveHandler(DropEvent, new DragEventHandler(Control_Drop));
        }

        private void Control_Drop(object sender, DragEventArgs e)
        {
            IsDragOver = false;
        }

        private void Control_DragEnter(object sender, DragEventArgs e)
        {
            IsDragOver = true;
        }

        private void Control_DragLeave(object sender, DragEventArgs e)
        {
            IsDragOver = false;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsDragOver
        {
            get { return (bool)GetValue(IsDragOverProperty); }
            set { SetValue(IsDragOverProperty, value); }
        }
    }
}
