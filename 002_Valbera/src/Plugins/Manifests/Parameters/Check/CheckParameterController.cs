/*
 * Links a boolean check parameter to a checkbox view model: the parameter's Value becomes
 * IsChecked, and toggling IsChecked writes it back and reports the change.
 */
using Valbera.Core.Plugins.Manifests.Parameters.Check;
using Valbera.UI.Parameters.Check;

namespace Valbera.Plugins.Manifests.Parameters.Check
{
    public class CheckParameterController : ParameterController<CheckParameter, UICheckParameterViewModel>
    {
        public CheckParameterController(CheckParameter parameter)
            : base(parameter)
        {
        }

        protected override UICheckParameterViewModel CreateModel()
        {
            return new UICheckParameterViewModel();
        }

        protected override void SetModelFromParameter()
        {
            base.SetModelFromParameter();

            Model.IsChecked = Parameter.Value;
            // This also raises OnValueChanged while the model is being loaded, so listeners get
            // the stored value at load time and not only after an edit.
            OnValueChanged(Parameter.Value);
        }

        protected override void OnModelPropertyChanged(string property)
        {
            if (property == "IsChecked")
            {
                Parameter.Value = Model.IsChecked;
                this.OnValueChanged(Parameter.Value);
            }
        }
    }
}
