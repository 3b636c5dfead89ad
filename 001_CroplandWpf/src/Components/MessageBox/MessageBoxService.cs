/*
 * Builds a modal window in code from a MessageBoxInfo, blocks until it closes and returns the
 * MessageBoxButton that closed it. Show first moves onto the UI thread. It then merges the
 * message-box theme into the window so that template and brush keys resolve, and lays out icon,
 * content, a footer of extra buttons and the right-aligned answer buttons. An answer button
 * becomes the result only after Validate passes; any other way of closing leaves the result at
 * Close. ShowException wraps an exception into an ExceptionInfo shown with the exception templates
 * and icon.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CroplandWpf.Components
{
    /// <summary>
    /// Shows a MessageBoxInfo in a modal window and returns the pressed button.
    /// </summary>
    public static class MessageBoxService
    {
        /// <summary>
        /// Pack URI into the CroplandWpf assembly; this dictionary is where the default template
        /// keys are defined.
        /// </summary>
        private static readonly Uri ResourcesUri = new Uri("pack://application:,,,/CroplandWpf;component/Themes/MessageBox.xaml");

        public static MessageBoxButton Show(MessageBoxInfo info)
        {
            // Callers on worker threads are served on the UI thread.
            var dispatcher = Application.Current?.Dispatcher;
            // Without a running Application there is no dispatcher, and the box is built on the
            // calling thread.
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                // Re-enters Show on the UI thread and blocks the worker until the user answers.
                return dispatcher.Invoke(() => Show(info));
            }

            // Stays Close unless an answer button passes validation, so the title-bar close and
            // closing footer buttons both return Close.
            var result = MessageBoxButton.Close;
            var window = new Window
            {
                Title = info.Title ?? "",
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = System.Windows.ResizeMode.NoResize,
                ShowInTaskbar = false,
                MaxWidth = 640,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            // TryFindResource searches the window's own resources before the application's, so
            // keys from this dictionary resolve even if the application does not merge it.
            window.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = ResourcesUri });
            // Prefers the application's active window and falls back to MainWindow. A hidden owner
            // is not attached, and the box then stays centred on the screen.
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(e => e.IsActive) ?? Application.Current?.MainWindow;
            if (owner != null && owner.IsVisible)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            // A null Buttons gives a single OK button.
            foreach (var button in info.Buttons ?? MessageBoxButtons.OK)
            {
                var control = new Button { Content = button.Header, IsDefault = button.IsDefault, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
                control.Click += (sender, e) =>
                {
                    // Validate runs for every answer button, including No and Cancel. When it
                    // returns false the window stays open and the result is unchanged.
                    if (info.Validate == null || info.Validate())
                    {
                        // The foreach variable is fresh on each pass, so each handler records its
                        // own button.
                        result = button;
                        window.Close();
                    }
                };
                buttons.Children.Add(control);
            }
            var footer = new WrapPanel();
            foreach (var button in info.FooterButtons ?? Enumerable.Empty<MessageBoxFooterButton>())
            {
                var control = new Button { Content = button.Header, Margin = new Thickness(0, 0, 8, 0) };
                control.Click += (sender, e) =>
                {
                    button.Action?.Invoke(button.Parameter);
                    // The action runs before the close, and it runs even when the box stays open.
                    if (button.ClosesMessageBox) window.Close();
                };
                footer.Children.Add(control);
            }
            var bottom = new DockPanel { Margin = new Thickness(0, 16, 0, 0) };
            // Buttons docked right is added first, so the footer, added last, fills the space to
            // its left.
            DockPanel.SetDock(buttons, Dock.Right);
            bottom.Children.Add(buttons);
            bottom.Children.Add(footer);

            var body = new DockPanel { Margin = new Thickness(16) };
            // Bottom is added before the content so the content, as last child, fills what remains
            // above it.
            DockPanel.SetDock(bottom, Dock.Bottom);
            body.Children.Add(bottom);
            // A missing key or a resource that is not a Brush simply leaves out the icon.
            if (info.IconBrushKey != null && window.TryFindResource(info.IconBrushKey) is Brush iconBrush)
            {
                var icon = new Rectangle { Width = 32, Height = 32, Fill = iconBrush, Margin = new Thickness(0, 0, 16, 0), VerticalAlignment = VerticalAlignment.Top };
                DockPanel.SetDock(icon, Dock.Left);
                body.Children.Add(icon);
            }
            var content = new StackPanel();
            content.Children.Add(CreateContent(window, info.Content, info.ContentTemplateKey));
            if (info.AdditionalContentTemplateKey != null)
            {
                // The same Content object is shown a second time through the other template.
                content.Children.Add(CreateContent(window, info.Content, info.AdditionalContentTemplateKey));
            }
            body.Children.Add(content);

            window.Content = body;
            window.ShowDialog();
            return result;
        }

        public static MessageBoxButton ShowException(Exception exception, string title, string content, string contentOverride, MessageBoxFooterButtonsCollection footerButtons)
        {
            return Show(new MessageBoxInfo
            {
                Title = title,
                Content = new ExceptionInfo(content, exception?.GetType().Name, contentOverride ?? exception?.Message, exception?.StackTrace, null, null),
                IconBrushKey = MessageBoxIconBrushDefaultKeys.Exception,
                ContentTemplateKey = MessageBoxContentTemplateDefaultKeys.Exception,
                AdditionalContentTemplateKey = MessageBoxAdditionalContentTemplateDefaultKeys.Exception,
                FooterButtons = footerButtons
            });
        }

        /// <summary>
        /// With no key, content becomes wrapped text from ToString, and null content gives an empty
        /// line. A key that is not found leaves ContentTemplate null, and WPF then shows the
        /// content with its default presentation.
        /// </summary>
        private static UIElement CreateContent(Window window, object content, string templateKey)
        {
            if (templateKey == null)
            {
                return new TextBlock { Text = content?.ToString(), TextWrapping = TextWrapping.Wrap };
            }
            return new ContentControl { Content = content, ContentTemplate = window.TryFindResource(templateKey) as DataTemplate, Focusable = false };
        }
    }
}
