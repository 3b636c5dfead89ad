/*
 * Font settings are text except the size, which is a double; weight, style and both colours stay
 * strings here, so whoever reads them has to parse them. OnSelectFont is never created in this
 * class and stays null until it is assigned.
 */
using System.Windows.Input;

namespace Valbera.UI.Parameters.Font
{
    public class UIFontParameterViewModel : UIParameterViewModel
    {
        public ICommand OnSelectFont { get; set; }

        private string _fontFamily;
        public string FontFamily { get => _fontFamily; set => Set(ref _fontFamily, value); }

        private double _fontSize;
        public double FontSize { get => _fontSize; set => Set(ref _fontSize, value); }

        private string _fontWeight;
        public string FontWeight { get => _fontWeight; set => Set(ref _fontWeight, value); }

        private string _fontStyle;
        public string FontStyle { get => _fontStyle; set => Set(ref _fontStyle, value); }

        private string _foreground;
        public string Foreground { get => _foreground; set => Set(ref _foreground, value); }

        private string _background;
        public string Background { get => _background; set => Set(ref _background, value); }
    }
}
