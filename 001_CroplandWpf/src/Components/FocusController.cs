using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace CroplandWpf.Components
{
    /// <summary>
    /// Lets a view model move keyboard focus to the element it is attached to
    /// (FocusController.Controller="{Binding ...}").
    /// </summary>
    public class FocusController
    {
        public static readonly DependencyProperty ControllerProperty =
            DependencyProperty.RegisterAttached("Controller", typeof(FocusController), typeof(FocusController),
                new PropertyMetadata(null, (d, e) =>
                {
                    if (e.NewValue is FocusController controller)
                    {
                        controller._target = d;
                    }
                }));

        public static FocusController GetController(DependencyObject obj)
        {
            return (FocusController)obj.GetValue(ControllerProperty);
        }

        public static void SetController(DependencyObject obj, FocusController value)
        {
            obj.SetValue(ControllerProperty, value);
        }

        // Typed object so the view models holding a controller load without PresentationCore (Mono).
        private object _target;

        /// <summary>
        /// Focuses the target once the dispatcher has processed pending input.
        /// </summary>
        public void EnqueueKeyboardFocus()
        {
            var target = _target as DispatcherObject;
            target?.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => Keyboard.Focus((IInputElement)_target)));
        }
    }
}
