/*
 * Links the template's text box and suggestion list to the control's dependency properties. An
 * edit typed by the user clears SelectedItem, opens the drop-down when text remains and runs
 * RefreshCommand. Keys pressed in the text box move the list's selection, close the drop-down or
 * complete. Complete closes the drop-down and sends CompleteCommand the control's SelectedItem, or
 * the raw text when nothing is selected. Both template parts may be missing, and every use checks
 * for null.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CroplandWpf.Components
{
    /// <summary>
    /// Text box with a drop-down of suggestions. Each text change runs RefreshCommand with the
    /// text; Enter or a click runs CompleteCommand with a SearchResultInfo: Enter with the chosen
    /// item, or KeyDown with the text when no item is chosen. Up and Down move the choice.
    /// </summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_List", Type = typeof(ListBox))]
    public class SearchAutocompleteControl : Control
    {
        static SearchAutocompleteControl()
        {
            // Makes the control look up a default style keyed by its own type in the assembly's
            // generic theme dictionary.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchAutocompleteControl), new FrameworkPropertyMetadata(typeof(SearchAutocompleteControl)));
        }

        /// <summary>
        /// Two-way by default, so a bound view-model property receives each edit; the default is an
        /// empty string.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(SearchAutocompleteControl),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register(nameof(Placeholder), typeof(string), typeof(SearchAutocompleteControl), new PropertyMetadata());
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(SearchAutocompleteControl), new PropertyMetadata());
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(SearchAutocompleteControl), new PropertyMetadata());
        /// <summary>
        /// Opened only by a user edit that leaves text; closed by Escape, by Complete and by an
        /// edit that empties the text.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(nameof(IsDropDownOpen), typeof(bool), typeof(SearchAutocompleteControl), new PropertyMetadata(false));
        public static readonly DependencyProperty RefreshCommandProperty = DependencyProperty.Register(nameof(RefreshCommand), typeof(ICommand), typeof(SearchAutocompleteControl), new PropertyMetadata());
        public static readonly DependencyProperty CompleteCommandProperty = DependencyProperty.Register(nameof(CompleteCommand), typeof(ICommand), typeof(SearchAutocompleteControl), new PropertyMetadata());

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public bool IsDropDownOpen { get => (bool)GetValue(IsDropDownOpenProperty); set => SetValue(IsDropDownOpenProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public ICommand CompleteCommand { get => (ICommand)GetValue(CompleteCommandProperty); set => SetValue(CompleteCommandProperty, value); }

        /// <summary>
        /// Null until OnApplyTemplate runs, or when the template lacks the part or holds another
        /// type.
        /// </summary>
        private TextBox _textBox;
        private ListBox _list;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _textBox = GetTemplateChild("PART_TextBox") as TextBox;
            _list = GetTemplateChild("PART_List") as ListBox;
            if (_textBox != null) _textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            if (_list != null) _list.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                // Null when the click landed outside an item container, for example on the
                // scrollbar, so only a click on an item completes.
                if (ItemsControl.ContainerFromElement(_list, (DependencyObject)e.OriginalSource) != null) Complete();
            };
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Only an edit made while the text box holds focus, or before any template exists,
            // counts as typing. For example, a view model that resets Text while focus is
            // elsewhere neither refreshes nor opens the drop-down.
            if (e.Property == TextProperty && (_textBox == null || _textBox.IsKeyboardFocusWithin))
            {
                SelectedItem = null;
                // Null or empty text closes the drop-down.
                IsDropDownOpen = !string.IsNullOrEmpty(Text);
                RefreshCommand?.Execute(Text);
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Focus given to the control itself is passed on to the text box.
            if (e.NewFocus == this) _textBox?.Focus();
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Stops at the last item; with 3 items SelectedIndex goes from -1 through 0 and 1
                // to 2 and then stays there.
                case Key.Down when _list != null && _list.SelectedIndex < _list.Items.Count - 1:
                    _list.SelectedIndex++;
                    break;
                // Can step from 0 to -1, leaving the list with no selection.
                case Key.Up when _list != null && _list.SelectedIndex >= 0:
                    _list.SelectedIndex--;
                    break;
                case Key.Enter:
                    Complete();
                    break;
                case Key.Escape:
                    IsDropDownOpen = false;
                    break;
                default:
                    // Keys not listed fall through unhandled, so ordinary typing still reaches the
                    // text box.
                    return;
            }
            // Keeps handled keys away from the text box, so Up and Down do not move the caret.
            e.Handled = true;
        }

        private void Complete()
        {
            IsDropDownOpen = false;
            // A selected item always wins over the typed text.
            var info = SelectedItem != null
                ? new SearchResultInfo(SearchResultKind.Item, SelectedItem)
                : new SearchResultInfo(SearchResultKind.RawTextInput, Text);
            CompleteCommand?.Execute(info);
        }
    }
}
