/*
 * A content control that runs its Command with CommandParameter when a mouse button goes down on
 * it, in the tunnelling preview phase.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CroplandWpf.Components
{
    public class CommandContentControl : ContentControl
    {

        /// <summary>
        /// There is no default, so Command is null and mouse presses do nothing until it is set.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandContentControl), new PropertyMetadata());
                public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Passed unchanged to both CanExecute and Execute, and null by default.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(CommandContentControl), new PropertyMetadata());

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// This runs before child elements see the press, and it leaves the event unhandled, so
        /// children still receive it. Any mouse button triggers the command.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            // A command that reports disabled is not executed.
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }

}
