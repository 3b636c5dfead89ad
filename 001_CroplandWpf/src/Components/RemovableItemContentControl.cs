/*
 * Overview: A content control that tracks a pressed state from mouse events and exposes error,
 * drop-readiness and two background brushes as dependency properties, so a style or template can
 * react to them through triggers and bindings. The constructor wires the three mouse handlers that
 * drive IsPressed, and the other properties change only when set from outside or through bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CroplandWpf.Components
{
    public class RemovableItemContentControl : ContentControl
    {
        /// <summary>
        /// The two bool flags here default to false.
        /// </summary>
        public static readonly DependencyProperty IsErrorProperty = DependencyProperty.Register("IsError", typeof(bool), typeof(RemovableItemContentControl), new PropertyMetadata(false));
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool), typeof(RemovableItemContentControl), new PropertyMetadata(false));
        public static readonly DependencyProperty IsReadyForDropProperty = DependencyProperty.Register("IsReadyForDrop", typeof(bool), typeof(RemovableItemContentControl), new PropertyMetadata());
        /// <summary>
        /// Neither brush property has a default value, so each stays null until a style, binding or
        /// caller supplies a brush.
        /// </summary>
        public static readonly DependencyProperty BackgroundOnMouseEnterProperty = DependencyProperty.Register("BackgroundOnMouseEnter", typeof(SolidColorBrush), typeof(RemovableItemContentControl), new PropertyMetadata());
        public static readonly DependencyProperty BackgroundMouseDownProperty = DependencyProperty.Register("BackgroundMouseDown", typeof(SolidColorBrush), typeof(RemovableItemContentControl), new PropertyMetadata());
        static RemovableItemContentControl()
        {
            // Makes WPF look up the default style keyed to this class instead of reusing
            // ContentControl's, so the control's look comes from a style targeting
            // RemovableItemContentControl.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RemovableItemContentControl), new FrameworkPropertyMetadata(typeof(RemovableItemContentControl)));
        }

        public RemovableItemContentControl()
        {
            // Handlers attached with += do not run for events a child has already marked handled,
            // so a child that handles the press leaves IsPressed false.
            MouseDown += RemovableItemContentControl_MouseDown;
            MouseUp += RemovableItemContentControl_MouseUp;
            // Only MouseDown sets IsPressed, so once a drag leaves the control the pressed state
            // stays cleared even if the pointer comes back with the button still held.
            MouseLeave += RemovableItemContentControl_MouseLeave;
        }

        private void RemovableItemContentControl_MouseLeave(object sender, MouseEventArgs e)
        {
            IsPressed = false;
        }

        private void RemovableItemContentControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            IsPressed = false;
        }

        private void RemovableItemContentControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsPressed = true;
        }

        public override string ToString()
        {
            // Returns the data item's text, so the control reads as its bound item. Without a
            // DataContext it returns the fixed class name.
            return DataContext != null ? DataContext.ToString() : "RemovableItemContentControl";
        }

        public bool IsError
        {
            get { return (bool) GetValue(IsErrorProperty); }
            set { SetValue(IsErrorProperty, value); }
        }

        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        public bool IsReadyForDrop
        {
            get { return (bool)GetValue(IsReadyForDropProperty); }
            private set { SetValue(IsReadyForDropProperty, value); }
        }

        public SolidColorBrush BackgroundOnMouseEnter
        {
            get { return (SolidColorBrush) GetValue(BackgroundOnMouseEnterProperty); }
            set { SetValue(BackgroundOnMouseEnterProperty, value); }
        }

        public SolidColorBrush BackgroundMouseDown
        {
            get { return (SolidColorBrush)GetValue(BackgroundMouseDownProperty); }
            set { SetValue(BackgroundMouseDownProperty, value); }
        }
    }
}
