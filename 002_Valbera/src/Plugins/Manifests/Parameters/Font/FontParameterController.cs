/*
 * Links a font parameter to its view model. A command opens the Windows Forms font dialog, seeded
 * with the parameter's current font, and stores the confirmed font back into the parameter before
 * refreshing the model. The model carries family, size, weight, style, foreground and background.
 * OnModelPropertyChanged writes each of these back on its own and reports the single changed
 * value.
 */
using Valbera.Core.Plugins.Manifests.Parameters.Font;
using Valbera.UI.Parameters.Font;
using System.Windows.Forms;
using FontDialog = System.Windows.Forms.FontDialog;

namespace Valbera.Plugins.Manifests.Parameters.Font
{
    public class FontParameterController : ParameterController<FontParameter, UIFontParameterViewModel>
    {

        public FontParameterController(FontParameter parameter)
            : base(parameter)
        {
        }

        protected override UIFontParameterViewModel CreateModel()
        {
            return new UIFontParameterViewModel()
            {
                OnSelectFont = new CroplandWpf.MVVM.DelegateCommand(OnSelectFont)
            };
        }

        /// <summary>
        /// The dialog accepts only installed fonts. It hides the script, apply and effects
        /// controls, so it never changes foreground or background colors.
        /// </summary>
        public void OnSelectFont(object args)
        {
            FontDialog fontDialog = new FontDialog()
            {
                FontMustExist    = true,
                AllowScriptChange = false,
                ShowApply         = false,
                Font             = Parameter.GetFont(),
                ShowEffects      = false
            };

            // Any result other than Cancel is taken as acceptance, and the dialog's font is then
            // stored.
            if (fontDialog.ShowDialog() != DialogResult.Cancel)
            {
                Parameter.SetFont(fontDialog.Font);
                // The model is refreshed from the parameter after SetFont, so the view shows the
                // font as the parameter stores it.
                SetModelFromParameter();
            }
        }

        protected override void SetModelFromParameter()
        {
            base.SetModelFromParameter();

            this.Model.FontFamily   = Parameter.FontFamily;
            this.Model.FontSize     = Parameter.FontSize;
            this.Model.FontWeight   = Parameter.FontWeight;
            this.Model.FontStyle    = Parameter.FontStyle;
            this.Model.Foreground   = Parameter.Foreground;
            this.Model.Background   = Parameter.Background;
        }

        /// <summary>
        /// The six branches are independent string matches. Foreground and Background can only
        /// change here, because the dialog's effects are turned off.
        /// </summary>
        protected override void OnModelPropertyChanged(string property)
        {
            if (property == "FontStyle")
            {
                Parameter.FontStyle = Model.FontStyle;
                OnValueChanged(Parameter.FontStyle);
            }
            if (property == "FontFamily")
            {
                Parameter.FontFamily = Model.FontFamily;
                OnValueChanged(Parameter.FontFamily);
            }
            if (property == "FontWeight")
            {
                Parameter.FontWeight = Model.FontWeight;
                OnValueChanged(Parameter.FontWeight);
            }
            if (property == "FontSize")
            {
                Parameter.FontSize = Model.FontSize;
                OnValueChanged(Parameter.FontSize);
            }
            if (property == "Foreground")
            {
                Parameter.Foreground = Model.Foreground;
                OnValueChanged(Parameter.Foreground);
            }
            if (property == "Background") {
                Parameter.Background = Model.Background;
                OnValueChanged(Parameter.Background);
            }
        }
    }
}
