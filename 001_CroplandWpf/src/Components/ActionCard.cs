/*
 * A content control that carries a title, button text, theme name, command, enabled flag and
 * button style as dependency properties, so that bindings, styles or templates can fill in a card
 * with one action button. The class has no logic of its own. Each CLR property only reads or
 * writes its dependency property, so values set in code and values set by bindings go through the
 * same store.
 */
using System.Windows;
using System.Windows.Input;

namespace CroplandWpf.Components
{
    public class ActionCard : System.Windows.Controls.ContentControl
    {
        /// <summary>
        /// Title, ButtonText and Theme default to null, and the class itself never reads them, so
        /// any meaning they have comes from whatever binds to them.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
                "Title", typeof(string), typeof(ActionCard),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ButtonTextProperty =
            DependencyProperty.Register(
                "ButtonText", typeof(string), typeof(ActionCard),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.Register(
                "Theme", typeof(string), typeof(ActionCard),
                new PropertyMetadata(null));

        /// <summary>
        /// Nothing here calls the command or checks CanExecute, and ActionEnabled is stored
        /// separately, so keeping the two in step is up to whoever sets them.
        /// </summary>
        public static readonly DependencyProperty ActionProperty =
            DependencyProperty.Register(
                "Action", typeof(ICommand), typeof(ActionCard),
                new PropertyMetadata(null));

        /// <summary>
        /// Defaults to false, so a card with no value set reports its action as disabled.
        /// </summary>
        public static readonly DependencyProperty ActionEnabledProperty =
            DependencyProperty.Register(
                "ActionEnabled", typeof(bool), typeof(ActionCard),
                new PropertyMetadata(false));

        /// <summary>
        /// PropertyMetadata with no arguments leaves the default value null, so ButtonStyle is null
        /// until it is set.
        /// </summary>
        public static readonly DependencyProperty ButtonStyleProperty =
                DependencyProperty.Register(
                "ButtonStyle", typeof(System.Windows.Style), typeof(ActionCard),
                new PropertyMetadata());
        public string Title
        {
            get { return (string) GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string ButtonText
        {
            get { return (string) GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        public string Theme
        {
            get { return (string) GetValue(ThemeProperty); }
            set { SetValue(ThemeProperty, value); }
        }

        public ICommand Action
        {
            get { return (ICommand)GetValue(ActionProperty); }
            set { SetValue(ActionProperty, value); }
        }

        public System.Windows.Style ButtonStyle
        {

            get => (System.Windows.Style)GetValue(ButtonStyleProperty);
            set => SetValue(ButtonStyleProperty, value);
        }

        /// <summary>
        /// The cast to bool works because the property is registered as bool with a bool default,
        /// so GetValue does not return null here.
        /// </summary>
        public bool ActionEnabled
        {
            get { return (bool) GetValue(ActionEnabledProperty); }
            set { SetValue(ActionEnabledProperty, value); }
        }

    }
}
