/*
 * A control that does not take input and derives display state from a credits amount string.
 * Whenever CreditsAmountString changes, it sets its own visibility, whether the text is blank, and
 * whether the amount reads as singular, for its default style to use.
 */
namespace CroplandWpf.Components
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    public class CreditsCountPresenter : Control
    {
        /// <summary>
        /// Defaults to the empty string. OnPropertyChanged runs only on a change, so the flags keep
        /// their registered defaults until a different value is set.
        /// </summary>
        public static readonly DependencyProperty CreditsAmountStringProperty =
            DependencyProperty.Register(nameof(CreditsAmountString), typeof (string), typeof (CreditsCountPresenter), new PropertyMetadata(""));

        /// <summary>
        /// Defaults to false. It is left unchanged for null or blank text, so it keeps the value
        /// from the last non-blank amount.
        /// </summary>
        public static readonly DependencyProperty IsSingularProperty =
            DependencyProperty.Register(nameof(IsSingular), typeof (bool), typeof (CreditsCountPresenter), new PropertyMetadata());


        /// <summary>
        /// Both derived flags have private setters and change only when CreditsAmountString
        /// changes; the empty flag starts true to match the default empty text.
        /// </summary>
        public static readonly DependencyProperty CreditsAmountIsEmptyProperty =
            DependencyProperty.Register(nameof(CreditsAmountIsEmpty), typeof (bool), typeof (CreditsCountPresenter), new PropertyMetadata(true));

        public string CreditsAmountString
        {
            get => (string) GetValue(CreditsAmountStringProperty);
            set => SetValue(CreditsAmountStringProperty, value);
        }

        public bool IsSingular
        {
            get => (bool) GetValue(IsSingularProperty);
            private set => SetValue(IsSingularProperty, value);
        }

        public bool CreditsAmountIsEmpty
        {
            get => (bool) GetValue(CreditsAmountIsEmptyProperty);
            private set => SetValue(CreditsAmountIsEmptyProperty, value);
        }

        static CreditsCountPresenter()
        {
            // Points the default style key at this type, so the control takes the theme style
            // keyed to CreditsCountPresenter rather than the one for Control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CreditsCountPresenter), new FrameworkPropertyMetadata(typeof(CreditsCountPresenter)));
        }

        public CreditsCountPresenter()
        {
            // Turned off so the presenter never takes clicks, focus or tab stops.
            IsHitTestVisible = false;
            Focusable = false;
            IsTabStop = false;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == CreditsAmountStringProperty)
            {
                RefreshHeader();
            }
        }

        private void RefreshHeader()
        {
            // Null hides the control but keeps its layout space, because it uses Hidden rather
            // than Collapsed. Both flags are left unchanged.
            if (CreditsAmountString == null)
            {
                Visibility = Visibility.Hidden;
            }
            else if (string.IsNullOrWhiteSpace(CreditsAmountString))
            {
                // Text made only of whitespace, such as "  ", counts as empty too.
                Visibility = Visibility.Visible;
                CreditsAmountIsEmpty = true;
            }
            else
            {
                Visibility = Visibility.Visible;
                CreditsAmountIsEmpty = false;
                // Judged by the last character, so "1" and "21" are singular; amounts ending in "11"
                // are not.
                IsSingular = CreditsAmountString.Last() == '1' && !CreditsAmountString.EndsWith("11");
            }
        }
    }
}
