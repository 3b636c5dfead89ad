using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CroplandWpf.Components
{
    /// <summary>
    /// What MessageBoxService.Show displays. Content is shown through the DataTemplate found under
    /// ContentTemplateKey (and again under AdditionalContentTemplateKey) in the application
    /// resources, or as text when no key is given. IconBrushKey names a Brush resource painted as
    /// the icon. Validate, when set, must return true before a pressed button closes the box.
    /// </summary>
    public class MessageBoxInfo
    {
        public string Title { get; set; }
        public object Content { get; set; }
        public string IconBrushKey { get; set; }
        public string ContentTemplateKey { get; set; }
        public string AdditionalContentTemplateKey { get; set; }
        public MessageBoxButtons Buttons { get; set; } = MessageBoxButtons.OK;
        public MessageBoxFooterButtonsCollection FooterButtons { get; set; }
        public Func<bool> Validate { get; set; }
    }

    /// <summary>
    /// Show returns the pressed instance, so buttons are compared by reference. Close is returned
    /// when the box is closed without a button.
    /// </summary>
    public class MessageBoxButton
    {
        public static readonly MessageBoxButton Yes = new MessageBoxButton("Yes", true);
        public static readonly MessageBoxButton No = new MessageBoxButton("No", false);
        public static readonly MessageBoxButton Cancel = new MessageBoxButton("Cancel", false);
        public static readonly MessageBoxButton OK = new MessageBoxButton("OK", true);
        public static readonly MessageBoxButton Close = new MessageBoxButton("Close", false);

        public MessageBoxButton(string header, bool isDefault)
        {
            Header = header;
            IsDefault = isDefault;
        }

        public string Header { get; }

        /// <summary>
        /// The default button is pressed by Enter.
        /// </summary>
        public bool IsDefault { get; }
    }

    public class MessageBoxButtons : ReadOnlyCollection<MessageBoxButton>
    {
        public static readonly MessageBoxButtons OK = CreateNew(MessageBoxButton.OK);
        public static readonly MessageBoxButtons YesNo = CreateNew(MessageBoxButton.Yes, MessageBoxButton.No);
        public static readonly MessageBoxButtons YesNoCancel = CreateNew(MessageBoxButton.Yes, MessageBoxButton.No, MessageBoxButton.Cancel);

        private MessageBoxButtons(IList<MessageBoxButton> buttons) : base(buttons) { }

        public static MessageBoxButtons CreateNew(params MessageBoxButton[] buttons)
        {
            return new MessageBoxButtons(buttons);
        }

        /// <summary>
        /// One default button with this header.
        /// </summary>
        public static MessageBoxButtons CreateNew(string header)
        {
            return CreateNew(new MessageBoxButton(header, true));
        }
    }

    /// <summary>
    /// A button in the box's footer: runs Action with Parameter and, when ClosesMessageBox, closes
    /// the box (Show then returns MessageBoxButton.Close).
    /// </summary>
    public class MessageBoxFooterButton
    {
        public MessageBoxFooterButton(string header, Action<object> action, object parameter, bool closesMessageBox)
        {
            Header = header;
            Action = action;
            Parameter = parameter;
            ClosesMessageBox = closesMessageBox;
        }

        public string Header { get; }
        public Action<object> Action { get; }
        public object Parameter { get; }
        public bool ClosesMessageBox { get; }
    }

    public class MessageBoxFooterButtonsCollection : ReadOnlyCollection<MessageBoxFooterButton>
    {
        private MessageBoxFooterButtonsCollection(IList<MessageBoxFooterButton> buttons) : base(buttons) { }

        public static MessageBoxFooterButtonsCollection New(params MessageBoxFooterButton[] buttons)
        {
            return new MessageBoxFooterButtonsCollection(buttons);
        }

        public static MessageBoxFooterButtonsCollection Single(string header, Action<object> action, object parameter = null, bool closesMessageBox = false)
        {
            return New(new MessageBoxFooterButton(header, action, parameter, closesMessageBox));
        }
    }

    /// <summary>
    /// Resource keys of the icon brushes; the application supplies the brushes.
    /// </summary>
    public static class MessageBoxIconBrushDefaultKeys
    {
        public const string None = null;
        public const string Cloud = "brushMessageBoxIcon_Cloud";
        public const string Warning = "brushMessageBoxIcon_Warning";
        public const string Error = "brushMessageBoxIcon_Error";
        public const string Information = "brushMessageBoxIcon_Information";
        public const string Question = "brushMessageBoxIcon_Question";
        public const string Exception = "brushMessageBoxIcon_Exception";
        public const string Valbera = "brushMessageBoxIcon_Valbera";
    }

    /// <summary>
    /// Keys of the DataTemplates for ExceptionInfo content, defined in Themes/MessageBox.xaml.
    /// </summary>
    public static class MessageBoxContentTemplateDefaultKeys
    {
        public const string Exception = "templateMessageBoxContent_Exception";
    }

    public static class MessageBoxAdditionalContentTemplateDefaultKeys
    {
        public const string Exception = "templateMessageBoxAdditionalContent_Exception";
    }

    public class ExceptionInfo
    {
        public ExceptionInfo(string header, string exceptionType, string message, string stackTrace, string path, string question)
        {
            Header = header;
            ExceptionType = exceptionType;
            Message = message;
            StackTrace = stackTrace;
            Path = path;
            Question = question;
        }

        public string Header { get; }
        public string ExceptionType { get; }
        public string Message { get; }
        public string StackTrace { get; }
        public string Path { get; }
        public string Question { get; }
    }
}
